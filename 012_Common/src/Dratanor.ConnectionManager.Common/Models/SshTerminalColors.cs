/*
 * Holds one SSH terminal color scheme as hex strings, plus the preset name it came from, and ships
 * a fixed table of built-in schemes. Equality compares all five strings, so a scheme counts as
 * unchanged only if its name and every color match. Callers reach the table through Presets or
 * DefaultPreset and compare schemes that may be null with the static Equals.
 */
using System;
using System.Linq;

namespace Dratanor.ConnectionManager.Common.Models
{
    public sealed class SshTerminalColors : IEquatable<SshTerminalColors>
    {
        /// <summary>
        /// DefaultPresetName equals the PresetColors of the "Default" entry in Presets.
        /// </summary>
        public const string CustomPresetName = @"Custom";
        public const string DefaultPresetName = @"Default";

        /// <summary>
        /// This name list is separate from Presets, and position i here is not position i there.
        /// Match schemes by comparing a name with PresetColors.
        /// </summary>
        public static string[] PresetNames = new[] { @"Ambience", @"Dracula", @"Dimmed Monokai", @"Default", @"Github Dark", @"Neon Night", @"Pastel Oak", @"Vintage", @"VS Code Dark+", @"Vs Code Light+", @"Vscode Dark Pastel", @"X Dark", @"Dimension 1337.7", @"DarkPastelNight", @"DarkPastelNight Pink Bg" };

        /// <summary>
        /// Each built-in scheme is tagged with its name in PresetColors. The field and its elements
        /// are writable, so changing an element affects every later reader, including
        /// DefaultPreset.
        /// </summary>
        public static SshTerminalColors[] Presets = new[] {
            new SshTerminalColors { PresetColors = @"Dracula", BackgroundColor = @"#0B0A0A", BoldColor = @"#EBE2E2", ForegroundColor = @"#F5E9E9", UnderlinedColor = @"#F5E9E9" },
            new SshTerminalColors { PresetColors = @"Dimmed Monokai", BackgroundColor = @"#1E1E1E", BoldColor = @"#E8E8E8", ForegroundColor = @"#E8E8E8", UnderlinedColor = @"#E8E8E8" },
            new SshTerminalColors { PresetColors = @"Default", BackgroundColor = @"#E8E8E8", BoldColor = @"#1E1E1E", ForegroundColor = @"#282A36", UnderlinedColor = @"#F6F7F7" },
            new SshTerminalColors { PresetColors = @"Github Dark", BackgroundColor = @"#0D1117", BoldColor = @"#F6F7F9", ForegroundColor = @"#E6EDF3", UnderlinedColor = @"#0D1117" },
            new SshTerminalColors { PresetColors = @"Neon Night", BackgroundColor = @"#13131A", BoldColor = @"#E8E8E8", ForegroundColor = @"#E8E8E8", UnderlinedColor = @"#E8E8E8" },
            new SshTerminalColors { PresetColors = @"Pastel Oak", BackgroundColor = @"#E8E8E8", BoldColor = @"#2E2E3A", ForegroundColor = @"#2E2E3A", UnderlinedColor = @"#2E2E3A" },
            new SshTerminalColors { PresetColors = @"Vintage", BackgroundColor = @"#E8E8E8", BoldColor = @"#E8E8E8", ForegroundColor = @"#E8E8E8", UnderlinedColor = @"#E8E8E8" },
            new SshTerminalColors { PresetColors = @"VS Code Dark+", BackgroundColor = @"#F5FCFC", BoldColor = @"#383E40", ForegroundColor = @"#195F6C", UnderlinedColor = @"#195F6C" },
            new SshTerminalColors { PresetColors = @"Vs Code Light+", BackgroundColor = @"#F7FAFA", BoldColor = @"#1E1E1E", ForegroundColor = @"#1E1E1E", UnderlinedColor = @"#1E1E1E" },
            new SshTerminalColors { PresetColors = @"Vscode Dark Pastel", BackgroundColor = @"#24C7F9", BoldColor = @"#1E1E1E", ForegroundColor = @"#E8E8E8", UnderlinedColor = @"#1E1E1E" },
            new SshTerminalColors { PresetColors = @"X Dark", BackgroundColor = @"#37D0E5", BoldColor = @"#293E4C", ForegroundColor = @"#F5E9E9", UnderlinedColor = @"#293E4C" },
            new SshTerminalColors { PresetColors = @"Dimension 1337.7", BackgroundColor = @"#F5FCFC", BoldColor = @"#E8E8E8", ForegroundColor = @"#1B1F24", UnderlinedColor = @"#1B1F24" },
            new SshTerminalColors { PresetColors = @"DarkPastelNight", BackgroundColor = @"#0B0A0A", BoldColor = @"#1E1E1E", ForegroundColor = @"#E8E8E8", UnderlinedColor = @"#E8E8E8" },
            new SshTerminalColors { PresetColors = @"DarkPastelNight Pink Bg", BackgroundColor = @"#1E1E1E", BoldColor = @"#E8E8E8", ForegroundColor = @"#E8E8E8", UnderlinedColor = @"#E8E8E8" },
        };


        public string PresetColors { get; set; }
        public string BackgroundColor { get; set; }
        public string ForegroundColor { get; set; }
        public string BoldColor { get; set; }
        public string UnderlinedColor { get; set; }

        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive: "#e8e8e8" and "#E8E8E8" differ, and
        /// so do two equal palettes with different PresetColors. The argument must be non-null.
        /// </summary>
        public bool Equals(SshTerminalColors? other)
        {
            return PresetColors == other.PresetColors
                && BackgroundColor == other.BackgroundColor
                && ForegroundColor == other.ForegroundColor
                && BoldColor == other.BoldColor
                && UnderlinedColor == other.UnderlinedColor;
        }

        /// <summary>
        /// Two nulls are equal, and exactly one null is unequal; otherwise the instance Equals
        /// decides.
        /// </summary>
        public static bool Equals(SshTerminalColors? one, SshTerminalColors? other)
        {
            if (one is null)
            {
                return other is null;
            }

            return other is not null && one.Equals(other);
        }

        /// <summary>
        /// Searches Presets by name on every access and returns that same element, not a copy, so
        /// editing the result edits the preset.
        /// </summary>
        public static SshTerminalColors DefaultPreset => Presets.Where(i => i.PresetColors == @"Default").First();
    }
}
