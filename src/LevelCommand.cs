/*
 * Holds one named, typed rectangle from a level together with string properties whose keys ignore
 * case. Game1 looks for commands whose type is "Sign" and shows their "Text" property when the
 * player overlaps the rectangle.
 */
namespace FantasyLand
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    public class LevelCommand
    {
        /// <summary>
        /// Keys ignore case, so "text" and "Text" reach the same entry.
        /// </summary>
        private Dictionary<string, string> Properties { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LevelCommand(string name, string cmdType, Rectangle location)
        {
            this.Name = name;
            this.CommandType = cmdType;
            this.Location = location;
        }

        public string Name { get; private set; }

        public string CommandType { get; private set; }

        public Rectangle Location { get; private set; }

        public string this[string propertyName]
        {
            get
            {
                // A missing key gives null rather than an exception.
                if (this.Properties.ContainsKey(propertyName))
                {
                    return this.Properties[propertyName];
                }

                return null;
            }

            set
            {
                // Assigning null removes an existing key, and a missing key then reads back as
                // null anyway.
                if (value == null && this.Properties.ContainsKey(propertyName))
                {
                    this.Properties.Remove(propertyName);
                }
                else
                {
                    this.Properties[propertyName] = value;
                }
            }
        }
    }
}
