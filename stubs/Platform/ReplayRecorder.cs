// Stand-in for the gameplay-recording plug-in: records no pictures, but keeps whether a recording runs and how long the kept one is.
using System;
using UnityEngine;

public static class ReplayRecorder
{
    static float startedAt;

    public static bool isSupported { get { return true; } }
    public static bool isRecording { get; private set; }
    /// Length in seconds of the last recording kept; 0 when none is kept.
    public static float recordedLength { get; private set; }

    /// Forgets the kept recording, as on a device that has none (a test's new game).
    public static void Reset()
    {
        isRecording = false;
        recordedLength = 0f;
    }

    public static void StartRecording()
    {
        isRecording = true;
        recordedLength = 0f;
        startedAt = Time.time;
    }

    public static void StopRecording(bool keep)
    {
        if (!isRecording) return;
        isRecording = false;
        recordedLength = keep ? Time.time - startedAt : 0f;
    }

    /// The share sheet: it says which recording it shares and closes at once.
    public static void ShowSharing(Action onClosed)
    {
        Debug.Log("Share sheet: the " + recordedLength.ToString("F1") + " s recording");
        onClosed();
    }
}
