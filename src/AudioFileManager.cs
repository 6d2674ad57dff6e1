using UnityEngine;

/// <summary>
/// A named set of voice files: each object holding one is found by its name (e.g. "VoiceFiles_08")
/// and hands out its audio sources by index.
/// </summary>
public class AudioFileManager : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(AudioFileManager));

    public AudioSource[] files;

    /// <summary>
    /// The live AudioFileManager on the object with that name, or null.
    /// </summary>
    public static AudioFileManager GetInstanceByName(string name) {
        foreach (AudioFileManager manager in FindObjectsOfType(typeof(AudioFileManager))) {
            if (manager.gameObject.name == name) {
                return manager;
            }
        }
        log.WarnFormat("No voice files named {0}", name);
        return null;
    }

    /// <summary>
    /// The voice file at that index, or null when there is none.
    /// </summary>
    public AudioSource GetFile(int index) {
        if (files == null || index < 0 || index >= files.Length) {
            log.WarnFormat("{0} has no voice file {1}", gameObject.name, index);
            return null;
        }
        return files[index];
    }
}
