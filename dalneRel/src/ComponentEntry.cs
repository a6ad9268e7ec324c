/*
 * Describes one released version of a component and reads its build type from JSON. VersionType is
 * bound to VersionTypeConverter, which accepts an enum name or a defined integer and always writes
 * the integer, so saved files are read back through the number branch. Clone and FullComponentInfo
 * both build on update, which copies every field.
 */
using System;
using System.Text.Json.Serialization;

namespace dalneRel
{
    public class VersionTypeConverter : JsonConverter<TypeOfBuild>
    {
        public override TypeOfBuild Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            if (reader.TokenType == System.Text.Json.JsonTokenType.String)
            {
                string s = reader.GetString()!;
                // Parsing ignores case, so "Beta" and "BETA" both map to beta. Numeric strings
                // such as "1" pass only when they match a defined value, as numbers do below.
                if (!Enum.TryParse(reader.GetString(), true, out TypeOfBuild d) || !Enum.IsDefined(d))
                {
                    throw new DalneRelException($"release name {s} is not valid");
                }
                return d;
            }

            // Undefined integers fall through to the exception below, as do tokens that are
            // neither string nor number, such as null.
            if (reader.TokenType == System.Text.Json.JsonTokenType.Number)
            {
                int i = reader.GetInt32();
                if (Enum.IsDefined(typeof(TypeOfBuild), i))
                {
                    return (TypeOfBuild)i;
                }
            }

            throw new DalneRelException("Invalid version type specified");
        }

        public override void Write(System.Text.Json.Utf8JsonWriter writer, TypeOfBuild value, System.Text.Json.JsonSerializerOptions options)
        {
            writer.WriteNumberValue((int)value);
        }
    }

    public class ComponentEntry
    {
        public DateTime ReleaseDate { get; set; }

        public string? ComponentVersion { get; set; }

        public string? Revision { get; set; }

        public string? Filename { get; set; }

        public string? ReleaseNotesFilename { get; set; }

        public string? Signature { get; set; }

        public bool IsPublic { get; set; }

        [JsonConverter(typeof(VersionTypeConverter))]
        public TypeOfBuild VersionType { get; set; }

        public override string ToString()
        {
            return $"version: {ComponentVersion} ({Revision}), released at: {ReleaseDate}, path: {Filename}";
        }

        /// <summary>
        /// Copies all eight stored fields from cpEntry onto this instance; a new property must be
        /// added here or Clone and FullComponentInfo.update will leave it out.
        /// </summary>
        public void update(ComponentEntry cpEntry)
        {
            this.ReleaseDate = cpEntry.ReleaseDate;
            this.ComponentVersion = cpEntry.ComponentVersion;
            this.Revision = cpEntry.Revision;
            this.Filename = cpEntry.Filename;
            this.ReleaseNotesFilename = cpEntry.ReleaseNotesFilename;
            this.Signature = cpEntry.Signature;
            this.IsPublic = cpEntry.IsPublic;
            this.VersionType = cpEntry.VersionType;
        }

        /// <summary>
        /// The copy is made field by field through update, so it shares the same string references
        /// as the source.
        /// </summary>
        public ComponentEntry Clone()
        {
            ComponentEntry ce = new ComponentEntry();
            ce.update(this);
            return ce;
        }
    }
}
