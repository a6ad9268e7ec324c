/*
 * Flattens one version entry together with its component's name and article number; update fills
 * it from both and returns itself for chaining, and release builds print only their version.
 */
namespace dalneRel
{
    public class FullComponentInfo : ComponentEntry
    {
        public string? Name { get; set; }
        public string? ArtNr { get; set; }

        public FullComponentInfo update(Component comp, ComponentEntry cpEntry)
        {
            this.update(cpEntry);
            this.Name = comp.Name;
            this.ArtNr = comp.ArtNr;
            return this;
        }

        public override string ToString()
        {
            if (VersionType == TypeOfBuild.release)
                return ComponentVersion!;
            return $"{ComponentVersion} ({VersionType})";
        }
    }
}
