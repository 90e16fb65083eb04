/*
 * Maps DesktopSize enum members to pixel dimensions by parsing member names of the form
 * Size{width}x{height}, and builds such a name from a width and height to look a member up.
 * Sorting goes by width, then height, then enum value. Members whose names don't fit the pattern
 * measure 0 by 0, so they sort first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Utils
{
    public static class DesktopSizeExtensions
    {
        private const string PREFIX = "Size";
        private const char SEPARATOR = 'x';

        public static bool TryParseDesktopWidth(int width, int hight, out DesktopSize desktopSize)
        {
            string desktopSizeString = $"{PREFIX}{width}{SEPARATOR}{hight}";

            // Enum.TryParse is case-sensitive here, so the built name must match a member name
            // exactly.
            return Enum.TryParse(desktopSizeString, out desktopSize);
        }

        public static List<DesktopSize> OrderByResolution(this IEnumerable<DesktopSize> sizes)
        {
            return sizes
                .OrderBy(x => GetDesktopWidth(x))
                .ThenBy(x => GetDesktopHeight(x))
                .ThenBy(x => x)
                .ToList();
        }

        public static int GetDesktopWidth(this DesktopSize size)
        {
            if (!TryGetWidthAndHeight(size, out int width, out _))
                return 0;

            return width;
        }

        public static int GetDesktopHeight(this DesktopSize size)
        {
            if (!TryGetWidthAndHeight(size, out _, out int height)) 
                return 0;

            return height;
        }

        private static bool TryGetWidthAndHeight(
            DesktopSize desktopSize,
            out int width,
            out int height)
        {
            width = 0;
            height = 0;

            var desktopSizeString = desktopSize.ToString();

            if (!desktopSizeString.StartsWith(PREFIX))
                return false;

            var dimensions = desktopSizeString.Substring(PREFIX.Length).Split(SEPARATOR);

            if (dimensions.Length != 2)
                return false;

            // Width may keep a parsed value even when the height fails to parse, but both getters
            // return 0 whenever this returns false.
            return int.TryParse(dimensions[0], out width) && int.TryParse(dimensions[1], out height);
        }
    }
}
