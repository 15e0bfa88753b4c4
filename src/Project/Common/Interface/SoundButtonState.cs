namespace Project.Common.Interface
{
    /// <summary>The looks of a sound button: the index of its texture.</summary>
    public enum SoundButtonState
    {
        Enabled,
        Disabled,
    }
}
