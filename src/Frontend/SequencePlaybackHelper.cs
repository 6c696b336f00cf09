using UnityEngine;

/// <summary>
/// Developer helper kept on the debug screen next to the frame rate helper; it holds nothing the game reads.
/// </summary>
public class SequencePlaybackHelper : MonoBehaviour
{
}
