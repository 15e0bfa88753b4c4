namespace Project.Home
{
    /// <summary>A shop's interior, from which its room is made; the room's art is not drawn here, so it carries nothing more.</summary>
    public class InteriorData
    {
    }
}
