using System;
using System.Collections.Generic;
using System.Linq;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Utils;

namespace Dratanor.ConnectionManager.Core.Utils;

/// <summary>The desktop sizes the RDP settings dialogs offer, smallest first.</summary>
public static class DesktopSizeHelper
{
    public static IList<DesktopSize> AllSizes { get; } = Enum.GetValues(typeof(DesktopSize)).Cast<DesktopSize>().OrderByResolution();
}
