using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lays copies of one terrain piece end to end along z, from the piece's own place, so that they
/// reach piecesAhead pieces beyond the train while it moves forward.
/// </summary>
public class TerrainGenerator : MonoBehaviour {

    public GameObject   piece;
    public Transform    train;
    public float        pieceLength = 100;
    public int          piecesAhead = 3;

    List<GameObject> allPieces = new List<GameObject>();
    float   lastTrainZ;

    void Update () {
        if (train.position.z > lastTrainZ) {
            while (piece.transform.position.z + pieceLength * allPieces.Count < train.position.z + pieceLength * piecesAhead) {
                GameObject addPiece = Instantiate (piece, piece.transform.position + Vector3.forward * (pieceLength * allPieces.Count), piece.transform.rotation);
                addPiece.transform.parent = transform;
                addPiece.SetActive (true);
                allPieces.Add (addPiece);
            }
        }
        lastTrainZ = train.position.z;
    }

    /// <summary>
    /// Destroys every piece laid, so the next run lays them anew from the start.
    /// </summary>
    public void destroyAll () {
        for (int i = 0; i < allPieces.Count; i++) {
            Destroy (allPieces [i]);
        }
        allPieces.Clear ();
    }
}
