using System;
using System.Collections.Generic;
using System.Linq;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    // The desktop sizes the RDP dialogs offer (written from their callers): every size of DesktopSize.
    public static class DesktopSizeHelper
    {
        public static IList<DesktopSize> AllSizes { get; } = Enum.GetValues(typeof(DesktopSize)).Cast<DesktopSize>().ToList();
    }
}
