namespace Mutator.Shared
{
    /// <summary>
    /// The game's names, as wwwroot/names.json holds them. Map ids are 1-based, so map n is
    /// Maps[n-1]; entry 0 of Mutators and Commanders is a placeholder that is never drawn.
    /// </summary>
    public class Names
    {
        public string[] Maps { get; set; } = null!;
        public string[] MapDescription { get; set; } = null!;
        public string[] Mutators { get; set; } = null!;
        public string[] Commanders { get; set; } = null!;
    }
}
