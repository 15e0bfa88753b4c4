namespace Project.Common
{
    /// <summary>The debug tools' values: the recogniser's level and zero-cross settings, the hidden choices.</summary>
    public partial class PlayData
    {
        /// <summary>The recogniser's input level threshold (0–32767) and zero-cross count, from its level edit.</summary>
        public int DebugJuliusSoundLv = 2000;
        public int DebugJuliusSoundZc = 60;
        /// <summary>The score edit's switch that hides the choices' marks.</summary>
        public bool DebugHiddenChoice;
    }
}
