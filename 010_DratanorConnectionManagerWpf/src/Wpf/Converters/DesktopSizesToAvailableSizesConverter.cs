/*
 * Filters the desktop sizes a dialog offers down to the resolutions reported by the attached
 * monitors, and sorts them for WPF bindings. Convert picks its input from the converter parameter:
 * a global-settings, create or edit dialog view model, a plain List<DesktopSize>, or, for
 * "bulkRdp", a list of EnumContainer entries that is pruned in place. GetAvailableSizes asks
 * user32 EnumDisplaySettings for every mode of every screen and maps each width and height onto a
 * DesktopSize name. OrderByWidthDisplay then sorts the surviving sizes, and ToLPTStr builds the
 * device-name bytes that the native call takes.
 */
using Dratanor.ConnectionManager.Common.Constants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using System.Windows.Forms;
using Dratanor.ConnectionManager.Common.Utils;
namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class DesktopSizesToAvailableSizesConverter : IValueConverter
    {
        /// <summary>
        /// Managed mirror of the Win32 DEVMODE structure with ANSI strings; the field order and the
        /// fixed 32-character name buffers must match the native layout, or the width and height
        /// would be read from the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;

            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;

            /// <summary>
            /// These four fields follow the display variant of the union in the native structure.
            /// </summary>
            public int dmPositionX;
            public int dmPositionY;
            public ScreenOrientation dmDisplayOrientation;
            public int dmDisplayFixedOutput;

            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;

            public int dmDisplayFlags;
            public int dmDisplayFrequency;

            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;

            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// Special mode numbers in Win32 that ask for the current or registry settings instead of
        /// an indexed mode; the loop below passes only indices from 0 upward.
        /// </summary>
        const int ENUM_CURRENT_SETTINGS = -1;
        const int ENUM_REGISTRY_SETTINGS = -2;

        /// <summary>
        /// The device name is passed as a null-terminated byte array built by ToLPTStr, matching
        /// the ANSI character set used by the struct.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(byte[] lpszDeviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// Converts value
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Type of target property</param>
        /// <param name="parameter">Parameter for converting logic</param>
        /// <param name="culture">Culture info, if know</param>
        /// <returns>List of available(selected) DesktopSize</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<DesktopSize> sizesList = new List<DesktopSize>();
            DesktopSize selectedSize = 0;
            bool includeCurrent = false;
            var typeParameter = parameter as string;

            // Each dialog parameter accepts either its view model, which also supplies the
            // selected size and forces that size into the result, or a bare List<DesktopSize>, for
            // which no size is forced.
            if (typeParameter == "globalSettings")
            {
                var valueVm = value as GlobalSessionsSettingsDialogViewModel;
                if (valueVm != null)
                {
                    sizesList = (List<DesktopSize>)valueVm.DesktopSizes;
                    selectedSize = valueVm.SelectedDesktopSize;
                    includeCurrent = true;
                }
                else
                {
                    sizesList = value as List<DesktopSize>;
                }
            }
            else if (typeParameter == "createRdp")
            {
                var valueVm = value as CreateRdpSecretDialogViewModel;
                if (valueVm != null)
                {
                    sizesList = (List<DesktopSize>)valueVm.DesktopSizes;
                    selectedSize = valueVm.SelectedDesktopSize;
                    includeCurrent = true;
                }
                else
                {
                    sizesList = value as List<DesktopSize>;
                }
            }
            else if (typeParameter == "bulkRdp")
            {
                var containerList = value as List<EnumContainer<DesktopSize>>;
                if (containerList != null)
                {
                    sizesList = new List<DesktopSize>();
                    // A leading null entry is removed from the bound list itself before the sizes
                    // are gathered.
                    if (containerList[0] == null)
                        containerList.RemoveAt(0);
                    containerList.ForEach(i => {
                        if (i != null)
                        {
                            if (i.Field.HasValue)
                            {
                                sizesList.Add(i.Field.Value);
                            }
                        }
                    });
                    includeCurrent = true;
                    var availableSizes = GetAvailableSizes();
                    // Only the set of kept sizes matters here; the returned container list keeps
                    // its original order.
                    var result = OrderByWidthDisplay(sizesList.Intersect(availableSizes.Distinct())).ToList();
                    var itesToKeep = containerList.Where(i =>
                    {
                        if (i != null)
                        {
                            if (i.Field.HasValue)
                            {
                                return result.Contains(i.Field.Value);
                            }
                        }
                        return false;
                    });
                    // Every entry whose size is unavailable is removed from the bound list by
                    // matching on Field, including null entries and entries without a value;
                    // ToList materializes Except before any removal, so the list is not changed
                    // while it is being enumerated.
                    containerList.Except(itesToKeep).ToList().ForEach(r => {
                        containerList.Remove(containerList.FirstOrDefault(i => i?.Field == r?.Field));
                    });
                    // The same list instance is returned, so the pruning is visible to its other
                    // holders.
                    return containerList;
                }
                else
                {
                    sizesList = value as List<DesktopSize>;
                }
            }
            else
            {
                var valueVm = value as EditRdpSecretDialogViewModel;
                if (valueVm != null)
                {
                    sizesList = (List<DesktopSize>)valueVm.DesktopSizes;
                    selectedSize = valueVm.SelectedDesktopSize;
                    includeCurrent = true;
                }
                else
                {
                    sizesList = value as List<DesktopSize>;
                }
            }
            if (sizesList != null)
            {
                var availableSizes = GetAvailableSizes();
                // Intersect yields distinct sizes in the order of sizesList, keeping only those
                // that a monitor reports or that equal 0.
                var result = sizesList.Intersect(availableSizes.Distinct()).ToList();
                // A view-model selection that no monitor supports is still appended, so the
                // control can show it.
                if (includeCurrent && !result.Contains(selectedSize))
                {
                    result.Add(selectedSize);
                }
                var orderedList = OrderByWidthDisplay(result).ToList();
                var typeResultParameter = parameter as string;
                // "index" reaches this point only through the final else branch, so the selected
                // size comes from an EditRdpSecretDialogViewModel, or is 0 for a plain list;
                // IndexOf gives -1 when the size is absent.
                if (typeResultParameter != null && typeResultParameter == "index")
                {
                    return orderedList.IndexOf(selectedSize);
                }
                return orderedList;
            }
            return null;
        }

        /// <summary>
        /// Converts value back
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Type of target property</param>
        /// <param name="parameter">Parameter for converting logic</param>
        /// <param name="culture">Culture info, if know</param>
        /// <returns>Same value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Identity: the list is passed back unchanged.
            return value;
        }

        private IList<DesktopSize> OrderByWidthDisplay(IEnumerable<DesktopSize> desktopSizes)
        {
            // Sizes become dictionary keys, so duplicates would make ToDictionary throw; both
            // callers pass distinct sizes. Sorting uses width and then height, so a 1024-wide size
            // precedes a 1280-wide one, and of two equal widths the lower height comes first.
            return desktopSizes.ToDictionary(s => s, s => new Tuple<int, int>(s.GetDesktopWidth(), s.GetDesktopHeight()))
                   .OrderBy(k => k.Value.Item1).ThenBy(k => k.Value.Item2).Select(s => s.Key).ToList();
        }

        private HashSet<DesktopSize> GetAvailableSizes()
        {

            List<String> displayDevices = Screen.AllScreens.Select(s => s.DeviceName).ToList();
            HashSet<DesktopSize> availableSizes = new HashSet<DesktopSize>();
            DEVMODE vDevMode = new DEVMODE();
            int i = 0;
            List<String> sizes = new List<String>();
            foreach (string d in displayDevices)
            {
                i = 0;
                // Mode indices are probed from 0 upward until the call fails, and i is reset for
                // each screen; the same DEVMODE is reused for every call.
                while (EnumDisplaySettings(d.ToLPTStr(), i, ref vDevMode))
                {
                    // Builds a name such as "Size1920x1080" that is matched against DesktopSize
                    // member names.
                    String option1 = "Size" + vDevMode.dmPelsWidth.ToString() + "x" + vDevMode.dmPelsHeight.ToString();
                    sizes.Add(option1);
                    i++;
                }
            }
            foreach (String s in sizes.Distinct())
            {
                DesktopSize size = 0;
                // A name that matches no member fails to parse and leaves size at 0, so unmatched
                // modes all fold into the 0 entry.
                Enum.TryParse(s, out size);
                availableSizes.Add(size);
            }
            // 0 is always present, so a 0 in the input always survives the intersection.
            availableSizes.Add(0);
            return availableSizes;
        }
    }
    public static class StringExtensions
    {
        public static byte[] ToLPTStr(this string str)
        {
            // One byte per character plus the terminating zero, so a 12-character name gives 13
            // bytes and an empty string gives only the zero.
            byte[] b_arr = new byte[str.Length + 1];
            int i = 0;
            foreach (char c in str.ToCharArray())
                b_arr[i++] = Convert.ToByte(c);
            b_arr[i] = Convert.ToByte('\0');
            return b_arr;
        }
    }
}
