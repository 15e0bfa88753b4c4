// Stand-in for the cloud speech SDK's audio names (namespace Microsoft.CognitiveServices.Speech.Audio): where a
// synthesizer's audio goes besides its result; the stand-in plays nothing, so a config only names the type.
namespace Microsoft.CognitiveServices.Speech.Audio
{
    public sealed class AudioConfig
    {
        private AudioConfig() { }
    }
}
