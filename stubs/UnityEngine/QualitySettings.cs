// Stand-in for the engine's QualitySettings (plain state).
namespace UnityEngine
{
    public enum QualityLevel { Fastest = 0, Fast = 1, Simple = 2, Good = 3, Beautiful = 4, Fantastic = 5 }

    public static class QualitySettings
    {
        public static QualityLevel currentLevel = QualityLevel.Good;
    }
}
