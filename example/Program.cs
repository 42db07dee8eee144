// The start: plays the loading scene and the main scene, then takes one typed command a line.
using System;
using UnityEngine;

Game game = Game.start ();
string line;
while (!Application.quitCalled && (line = Console.ReadLine ()) != null) {
    game.command (line);
    Console.WriteLine (game.status ());
}
