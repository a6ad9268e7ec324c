/*
 * Holds one product component with its name, article number and version entries, and makes a deep
 * copy, so editing a clone's entries leaves the original untouched.
 */
using System.Collections.Generic;
using System.Linq;

namespace dalneRel
{
    public class Component
    {
        public string? Name { get; set; }
        public string? ArtNr { get; set; }
        public List<ComponentEntry>? Versions { get; set; }

        public override string ToString()
        {
            return Name ?? "";
        }

        public Component Clone()
        {
            return new Component()
            {
                Name = this.Name,
                ArtNr = this.ArtNr,
                Versions = this.Versions?.Select(x => x.Clone()).ToList()
            };
        }
    }

}
