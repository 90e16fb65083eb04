/*
 * Runs a two-step CSV import dialog: step 1 collects the file, delimiter, header flag and secret
 * type, and step 2 lets the user map each secret property to a CSV column while paging through
 * sample rows. NextAction drives the flow, reloading the file into a CsvCachedReader and
 * rebuilding the mappings only when the loadCsv and generateMappings flags show that a step 1
 * input changed. Every mapping holds the same reader to compute its sample value, and
 * ValidateModel turns the current row into a Secret to flag mappings whose values fail validation.
 * Finish returns a CsvFile describing the column-to-property mapping; Finish, Cancel and every
 * reload first dispose the open reader and file stream.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// Wizard view model whose request type carries nothing and whose response reports whether the
    /// import was confirmed and, if so, how to read the CSV.
    /// </summary>
    public class ImportCsvDialogViewModel : DialogWithValidationViewModelBase<DummyRequest, ImportCsvResponse>
    {
        private readonly ILogger<ImportCsvDialogViewModel> log;
        private readonly IMapper mapper;
        private readonly IPropertyMappingProvider propertyMappingProvider;
        /// <summary>
        /// Path of the CSV file; any change forces both a reload and a mapping rebuild on the next
        /// NextAction.
        /// </summary>
        private string file;
        private ConnectionManager.Common.Constants.SecretType secretType;
        private bool hasHeaders;
        private string delimeter;
        private List<CsvPropertyMappingViewModel> mappings;
        private List<CsvColumnViewModel> targetColumns = new List<CsvColumnViewModel>();
        private readonly IValidation validation;
        /// <summary>
        /// 1 is the file options page and 2 is the mapping page; no other values are assigned.
        /// </summary>
        private int currentStep;
        /// <summary>
        /// Dirty flag: true means Mappings must be regenerated from SecretsMetadata before the
        /// mapping page is shown.
        /// </summary>
        private bool generateMappings = true;
        /// <summary>
        /// Dirty flag: true means the file must be reopened. It stays true after a failed load, so
        /// the next attempt retries.
        /// </summary>
        private bool loadCsv = true;
        /// <summary>
        /// Owned by this view model together with csvReader, and released only through Cleanup.
        /// </summary>
        private StreamReader streamReader;
        /// <summary>
        /// Shared with every mapping in Mappings, which read their sample values from its current
        /// row.
        /// </summary>
        private CsvCachedReader csvReader;
        /// <summary>
        /// Message of the last exception thrown while loading, reported by ValidateModel against
        /// File and cleared at the end of NextAction.
        /// </summary>
        private string loadCsvError;

        public ImportCsvDialogViewModel(
                    IMvxNavigationService navigationService,
                    ILocalization localization,
                    IValidation validation,
                    IAppWaitStateManager appWaitStateManager,
                    IMapper mapper,
                    ILoggerFactory logProvider,
                    IPropertyMappingProvider propertyMappingProvider)
            : base(navigationService, localization, validation, appWaitStateManager)
        {
            this.log = logProvider.CreateLogger<ImportCsvDialogViewModel>();
            this.mapper = mapper;
            this.validation = validation;
            this.propertyMappingProvider = propertyMappingProvider;

            // Each CanExecute predicate is re-evaluated in UpdateCommands, which runs on every
            // raised property change.
            CancelCommand = new MvxCommand(CancelAction);
            NextCommand = new MvxCommand(NextAction, CanNext);
            BackCommand = new MvxCommand(BackAction);
            FinishCommand = new MvxCommand(FinishAction, CanFinish);
            NextValueCommand = new MvxCommand(NextValueAction, CanNextValue);
            PreviousValueCommand = new MvxCommand(PreviousValueAction, CanPreviousValue);
        }

        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand NextCommand { get; private set; }

        public IMvxCommand BackCommand { get; private set; }

        public IMvxCommand FinishCommand { get; private set; }

        public IMvxCommand NextValueCommand { get; private set; }

        public IMvxCommand PreviousValueCommand { get; private set; }

        public int CurrentStep
        {
            get => currentStep;
            set
            {
                currentStep = value;
                RaisePropertyChanged();
            }
        }

        public string File
        {
            get => file;
            set
            {
                file = value;
                // A new file invalidates both the loaded rows and the columns the mappings point
                // to.
                generateMappings = true;
                loadCsv = true;
                RaisePropertyChanged();
            }
        }

        public Common.Constants.SecretType[] SecretTypes
        {
            get { return SecretsMetadata.Keys.ToArray(); }
        }

        public Common.Constants.SecretType SecretType
        {
            get => secretType;
            set
            {
                secretType = value;
                // Only the mappings depend on the secret type; the loaded file stays valid, so
                // loadCsv is left alone.
                generateMappings = true;
                RaisePropertyChanged();
            }
        }

        public bool HasHeaders
        {
            get => hasHeaders;
            set
            {
                hasHeaders = value;
                generateMappings = true;
                loadCsv = true;
                // Runs the whole Next flow at once, so the file is reloaded with the new header
                // setting and the grid and mappings are rebuilt immediately.
                NextAction(); // update data grid
                RaisePropertyChanged();
            }
        }

        public string Delimeter
        {
            get => delimeter;
            set
            {
                delimeter = value;
                // The delimiter changes how rows split into columns, so both the rows and the
                // mappings are invalidated.
                generateMappings = true;
                loadCsv = true;
                RaisePropertyChanged();
            }
        }

        public List<CsvPropertyMappingViewModel> Mappings
        {
            get => mappings;
            set
            {
                mappings = value;
                RaisePropertyChanged();
            }
        }

        public List<CsvColumnViewModel> TargetColumns
        {
            get => targetColumns;
            set
            {
                targetColumns = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Sets the step 1 defaults before the dialog is shown.
        /// </summary>
        public override void Prepare(DummyRequest request)
        {
            base.Prepare(request);
            CurrentStep = 1;
            // Going through the property setter also marks the CSV and the mappings as dirty.
            Delimeter = ",";
            // Assigns the field directly, because the HasHeaders setter would run NextAction
            // before any file has been chosen.
            hasHeaders = true;
            SecretType = Common.Constants.SecretType.Rdp;
        }

        /// <summary>
        /// Closing the window behaves like Cancel: the reader is released and an empty response is
        /// returned.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        /// <summary>
        /// Reports a load error first. On the mapping page it also test-builds a secret from the
        /// current row so that individual mappings can be flagged.
        /// </summary>
        protected override ValidationResult ValidateModel(IValidation validation)
        {
            if (!string.IsNullOrEmpty(loadCsvError))
                 return new ValidationResult(new List<ValidationFailure>()
                 {
                     new ValidationFailure(nameof(File), loadCsvError)
                 });

            // The step check comes first, so Mappings, which stays null until GenerateMappings
            // runs, is never read on step 1.
            if (CurrentStep == 2 && AreAllRequiredMappingCreated())
            {
                try
                {
                    ValidationResult validationResult = null;

                    // The connection type is taken from the sample value of whichever mapping
                    // targets CSV column 0. If no mapping does, First throws and the catch below
                    // reports a failed conversion.
                    ConnectionManager.Common.Constants.SecretType type = SecretType.Convert(Mappings.Where(m => m.TargetProperty != null && m.TargetProperty.Order == 0)
                        .First().SampleValue);

                    // Only mapped properties with a non-empty sample are included, keyed by
                    // property name and trimmed. For example, a Port column holding " 3389 "
                    // contributes Port = "3389".
                    var eSecret = new ExternalSecret
                    {
                        Type = type,
                        WrongValues = new List<string>(),
                        DefaultValues = new List<string>(),
                        PropertyValues = Mappings.Where(m => m.TargetProperty != null
                            && m.TargetProperty.Order != -1
                            && !string.IsNullOrEmpty(m.SampleValue))
                            .ToDictionary(m => m.SourceProperty, m => (object)m.SampleValue.Trim())
                    };
                    var secret = mapper.Map<Secret>(eSecret);
                    // Gives the test secret a fresh repository id before it is validated.
                    secret.SecretRepositoryId = Guid.NewGuid().ToString();

                    switch (type)
                    {
                        case ConnectionManager.Common.Constants.SecretType.Rdp:
                            validationResult = validation.Validate(secret as RdpSecret);
                            break;
                        case ConnectionManager.Common.Constants.SecretType.Ssh:
                            validationResult = validation.Validate(secret as SshSecret);
                            break;
                        default:
                            // Any type other than Rdp or Ssh lands in the catch below and is
                            // reported as a failed conversion.
                            throw new InvalidOperationException();
                    }

                    Mappings.ForEach(m =>
                    {
                        // A mapping is flagged when a validation error names its property. The OR
                        // keeps a flag that is already set, and this method never clears one.
                        // These errors reach the user only through these flags; the method still
                        // returns an empty result.
                        m.IsValidationError = m.IsValidationError || validationResult.Errors?.FirstOrDefault(e => e.PropertyName == m.SourceProperty) != null;
                    });
                }
                catch (Exception ex)
                {
                    log.LogDebug(ex, "ValidateModel: Failed to convert csv row to entity {Ex}", ex);
                    return new ValidationResult(
                        new List<ValidationFailure>()
                        {
                            new ValidationFailure("", "Failed to convert csv row")
                        });
                }
            }

            // An empty result counts as valid.
            return new ValidationResult();
        }

        private bool CanPreviousValue()
        {
            // The reader is null before the first successful load and after Cleanup, which
            // disables row paging.
            return csvReader != null;
        }

        /// <summary>
        /// Steps the shared reader back one row and refreshes every mapping's sample from it.
        /// </summary>
        private void PreviousValueAction()
        {
            csvReader.ReadPrevious();
            UpdateMappingsSampleValue();
        }

        private bool CanNextValue()
        {
            return csvReader != null;
        }

        /// <summary>
        /// Awaits the asynchronous read before refreshing, so the samples show the new row.
        /// </summary>
        private async void NextValueAction()
        {
            await csvReader.ReadNext();
            UpdateMappingsSampleValue();
        }

        private bool CanFinish()
        {
            // Finish needs the mapping page, a file that loaded and every mapping reporting no
            // error.
            return CurrentStep == 2 && string.IsNullOrEmpty(loadCsvError) && AreAllRequiredMappingCreated();
        }

        private bool AreAllRequiredMappingCreated()
        {
            // Relies on each mapping's own IsError, not on the secret validation flags set in
            // ValidateModel.
            return Mappings.All(m => !m.IsError);
        }

        /// <summary>
        /// Releases the file before closing and returns the settings the importer needs to read the
        /// CSV again.
        /// </summary>
        private async void FinishAction()
        {
            Cleanup();
            await FinishDialog(new ImportCsvResponse
            {
                Result = true,
                CsvFile = new CsvFile
                {
                    Files = new List<string> { File },
                    SecretType = SecretType,
                    HasHeader = HasHeaders,
                    Delimeter = delimeter.Replace("\\t", "\t"),
                    Mappings = Mappings
                        .Where(m => m.TargetProperty != null && m.TargetProperty.Order != -1)
                        .ToDictionary(m => m.SourceProperty, m => m.TargetProperty.Order),
                    Header = HasHeaders ? TargetColumns.Select(c => c.Name).ToArray() : null
                }
            });
        }

        private bool CanBack()
        {
            return CurrentStep == 2;
        }

        private void BackAction()
        {
            CurrentStep = 1;
        }

        private bool CanNext()
        {
            return CurrentStep == 1 && !string.IsNullOrWhiteSpace(File);
        }

        /// <summary>
        /// Applies the step 1 settings and moves to step 2 only if validation passes. It is also
        /// called from the HasHeaders setter to refresh the grid.
        /// </summary>
        private async void NextAction()
        {
            if(loadCsv)
            {
                // On a successful load the flag clears. On failure it stays set and loadCsvError
                // holds the message that the validation below reports.
                loadCsv = !(await LoadCsv());
            }

            if (generateMappings)
            {
                // Runs even after a failed load, in which case it uses whatever TargetColumns
                // already held.
                GenerateMappings();
                generateMappings = false;
            }

            ForseValidation();

            // HasErrors reflects the validation just forced, including any load error.
            if (!HasErrors)
            {
                CurrentStep = 2;
                UpdateMappingsSampleValue();
            }

            // The error is cleared only after validation has reported it, so it is shown once and
            // the next attempt starts clean.
            loadCsvError = null;
            UpdateCommands();
        }

        /// <summary>
        /// Returns a response left at its defaults, so the caller sees no confirmed import.
        /// </summary>
        private async void CancelAction()
        {
            Cleanup();
            await FinishDialog(new ImportCsvResponse());
        }

        /// <summary>
        /// Builds one mapping per property of the selected type, in SecretsMetadata order. Each
        /// starts pointed at the "unmapped" column, or at null when no columns are loaded.
        /// </summary>
        private void GenerateMappings()
        {
            PropertyDescription[] properties = SecretsMetadata[SecretType];
            Mappings = properties.Select(
                m => new CsvPropertyMappingViewModel
                {
                    SourceProperty = m.Name,
                    IsRequired = m.IsRequired,
                    SourcePropertyDisplayName = TextSource.GetText(m.LocalizationKey),
                    CsvReader = csvReader,
                    Mapper = mapper,
                    TargetProperty = TargetColumns.FirstOrDefault(c => c.Order == -1),
                    Type = m.Type,
                }).ToList();
            // Property changes on each mapping refresh the samples and the commands whenever the
            // user picks a different column.
            Mappings.ForEach(m => m.PropertyChanged += MappingPropertyChanged);

            ProvideDefaultMapping();
        }

        /// <summary>
        /// Without headers, column i is assigned positionally to the i-th property: for Rdp,
        /// columns 0, 1 and 2 go to Name, ComputerName and Port. With headers, each column name is
        /// resolved to a property by the provider, and a match there claims that column.
        /// </summary>
        private void ProvideDefaultMapping()
        {
            TargetColumns.ForEach(c =>
            {
                if (!HasHeaders)
                {
                    // Skips the "unmapped" entry and any column beyond the number of properties.
                    if (c.Order != -1 
                        && c.Order < Mappings.Count)
                    {
                        // Each assignment raises PropertyChanged, so MappingPropertyChanged
                        // refreshes samples once per mapped column.
                        Mappings[c.Order].TargetProperty = c;
                    }
                    return;
                }

                var property = propertyMappingProvider.GetSecretProperty(c.Name);
                if (property != null)
                {
                    var mapping = Mappings.FirstOrDefault(m => m.SourceProperty == property);
                    if (mapping != null)
                    {
                        mapping.TargetProperty = c;
                    }
                }
            });
        }

        private void MappingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to column selection changes, not to the sample or error updates the
            // mappings raise themselves.
            if (sender is CsvPropertyMappingViewModel && e.PropertyName == nameof(CsvPropertyMappingViewModel.TargetProperty))
            {
                UpdateMappingsSampleValue();
                UpdateCommands();
            }
        }

        private void UpdateMappingsSampleValue()
        {
            // Every mapping rereads its value from the shared reader's current row.
            Mappings.ForEach(m => m.UpdateSampleValue());
            // Called for its side effect of flagging mappings; the returned result is discarded.
            ValidateModel(validation);
            // Reassigning the same list raises PropertyChanged, because the setter does not
            // compare values, so bound views refresh after the items were changed in place.
            Mappings = Mappings;
        }

        /// <summary>
        /// Opens the file and reads the first row to learn the columns. Returns false and stores
        /// the exception message on any failure.
        /// </summary>
        private async Task<bool> LoadCsv()
        {
            try
            {
                // Disposes the previous reader and stream before the file is reopened.
                Cleanup();
                // FileShare.ReadWrite allows the file to be opened even while another process has
                // it open for writing.
                streamReader = new StreamReader(new FileStream(File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                csvReader = new CsvCachedReader(streamReader, Delimeter.Replace("\\t", "\t"), HasHeaders);
                // For an empty file the column list becomes empty, with no "unmapped" entry
                // either.
                if (await csvReader.ReadNext())
                {
                    UpdateTargetColumns();
                }
                else
                {
                    TargetColumns = new List<CsvColumnViewModel>();
                }

                return true;
            }
            catch (Exception ex)
            {
                loadCsvError = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Builds the column choices: index 0 is the "unmapped" entry with Order -1, followed by
        /// one entry per CSV column whose Order is its zero-based index. Three columns without
        /// headers give Unmapped(-1), Column 1(0), Column 2(1), Column 3(2).
        /// </summary>
        private void UpdateTargetColumns()
        {
            var column = new List<CsvColumnViewModel>
            {
                new CsvColumnViewModel { Name = TextSource.GetText("Target_Unmapped"), Order = -1 }
            };
            for (int i = 0; i < csvReader.ColumnCount; i++)
            {
                column.Add(new CsvColumnViewModel
                {
                    Name = HasHeaders ? csvReader.Header[i] : $"Column {i + 1}",
                    Order = i
                });
            }

            TargetColumns = column;
        }

        /// <summary>
        /// Lists the importable properties of each secret type. The order matters, because
        /// header-less files are mapped to properties by position. In the Any list, Type comes
        /// first, so by default it lands on column 0, which is the column ValidateModel reads the
        /// connection type from.
        /// </summary>
        private static readonly Dictionary<Common.Constants.SecretType, PropertyDescription[]> SecretsMetadata = new Dictionary<Common.Constants.SecretType, PropertyDescription[]>()
        {
            {
                Common.Constants.SecretType.Rdp, new[]
                {
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.Name), "Secret_Name", isRequired: true),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.ComputerName), "Secret_ComputerName", isRequired: true),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.Port), "Secret_Port", isRequired: false),

                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.Credentials), "Secret_Credentials", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.UserName), "Secret_UserName", isRequired: false),
                    new PropertyDescription(typeof(Secret),nameof(Secret.FullPath), "Secret_UserDomain", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.Password), "Secret_UserPassword", isRequired: false),

                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.CustomWidth), "RdpSecret_DesktopWidth", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.CustomHeight), "RdpSecret_DesktopHeight", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.AutoExpand), "RdpSecret_AutoExpand", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.ColorDepth), "RdpSecret_ColorDepth", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.RunAsAdmin), "RdpSecret_RunAsAdmin", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsLocalClipboardEnabled), "RdpSecret_Clipboard", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsLocalDrivesEnabled), "RdpSecret_Drives", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsLocalPrinterEnabled), "RdpSecret_Printer", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsLocalSmartCardsEnabled), "RdpSecret_SmartCards", isRequired: false),

                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.Audio), "RdpSecret_AudioPlayback", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsRecordAudio), "RdpSecret_AudioRecording", isRequired: false),
                }
            },
            {
                Common.Constants.SecretType.Ssh, new[]
                {
                    new PropertyDescription(typeof(SshSecret),nameof(RdpSecret.Name), "Secret_Name", isRequired: true),
                    new PropertyDescription(typeof(SshSecret),nameof(RdpSecret.ComputerName), "Secret_ComputerName", isRequired: true),
                    new PropertyDescription(typeof(SshSecret),nameof(RdpSecret.Port), "Secret_Port", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(RdpSecret.Credentials), "Secret_Credentials", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(RdpSecret.UserName), "Secret_UserName", isRequired: false),
                    new PropertyDescription(typeof(Secret),nameof(Secret.FullPath), "Secret_UserDomain", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(RdpSecret.Password), "Secret_UserPassword", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.CharacterSet), "SshSecret_CharacterSet", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.Font), "SshSecret_Font", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.FontSize), "SshSecret_FontSize", isRequired: false),
                }
            },
            {
                Common.Constants.SecretType.Any, new[]
                {
                    new PropertyDescription(typeof(Secret),"Type", "Secret_ConnectionType", isRequired: true),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.Name), "Secret_Name", isRequired: true),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.ComputerName), "Secret_ComputerName", isRequired: true),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.Port), "Secret_Port", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.Credentials), "Secret_Credentials", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.UserName), "Secret_UserName", isRequired: false),
                    new PropertyDescription(typeof(Secret),nameof(Secret.FullPath), "Secret_UserDomain", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.Password), "Secret_UserPassword", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.CustomWidth), "RdpSecret_DesktopWidth", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.CustomHeight), "RdpSecret_DesktopHeight", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.AutoExpand), "RdpSecret_AutoExpand", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.ColorDepth), "RdpSecret_ColorDepth", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.RunAsAdmin), "RdpSecret_RunAsAdmin", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsLocalClipboardEnabled), "RdpSecret_Clipboard", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsLocalDrivesEnabled), "RdpSecret_Drives", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsLocalPrinterEnabled), "RdpSecret_Printer", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsLocalSmartCardsEnabled), "RdpSecret_SmartCards", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.Audio), "RdpSecret_AudioPlayback", isRequired: false),
                    new PropertyDescription(typeof(RdpSecret),nameof(RdpSecret.IsRecordAudio), "RdpSecret_AudioRecording", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.CharacterSet), "SshSecret_CharacterSet", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.Font), "SshSecret_Font", isRequired: false),
                    new PropertyDescription(typeof(SshSecret),nameof(SshSecret.FontSize), "SshSecret_FontSize", isRequired: false),
                }
            }
        };

        /// <summary>
        /// Describes one importable property: its name, localization key, whether it is required,
        /// and its CLR type, resolved by reflection on the given entity type.
        /// </summary>
        internal sealed class PropertyDescription
        {
            public PropertyDescription(Type entity, string name, string key, bool isRequired)
            {
                Name = name;
                LocalizationKey = key;
                IsRequired = isRequired;
                // GetProperty returns null for a name the type does not have, so reading
                // PropertyType throws; the catch then falls back to string.
                try
                {
                    Type = entity.GetProperty(name).PropertyType;
                }
                catch
                {
                    Type = typeof(string);
                }
            }

            public string Name { get; private set; }

            public string LocalizationKey { get; private set; }

            public bool IsRequired { get; private set; }

            public Type Type { get; private set; }
        }

        /// <summary>
        /// Disposes the reader before the stream under it and nulls both, which also disables the
        /// row paging commands.
        /// </summary>
        private void Cleanup()
        {
            csvReader?.Dispose();
            csvReader = null;
            streamReader?.Dispose();
            streamReader = null;
        }

        /// <summary>
        /// Re-evaluates every command's CanExecute so buttons follow the current step, file and
        /// mapping state.
        /// </summary>
        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            NextCommand.RaiseCanExecuteChanged();
            BackCommand.RaiseCanExecuteChanged();
            NextValueCommand.RaiseCanExecuteChanged();
            PreviousValueCommand.RaiseCanExecuteChanged();
            FinishCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs on every raised property change, so command states never lag behind the model;
        /// NotIntercepted lets the event still reach bindings.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();

            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
