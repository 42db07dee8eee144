// Stand-in for the phone's native dialog plug-in (PlatformDialog): prints the message and both
// button labels, and reads the label the player presses from standard input.
using System;

public static class PlatformDialog {

    public enum Type { OKCancel }

    static string okLabel = "OK", cancelLabel = "Cancel";

    public static void SetButtonLabel (string ok, string cancel) {
        okLabel = ok;
        cancelLabel = cancel;
    }

    public static void Show (string message, Type type, Action onOk, Action onCancel) {
        Console.WriteLine ("[dialog] " + message + " [" + okLabel + "] [" + cancelLabel + "]");
        Action pressed = (Console.ReadLine () ?? "").Trim () == okLabel ? onOk : onCancel;
        if (pressed != null)
            pressed ();
    }
}
