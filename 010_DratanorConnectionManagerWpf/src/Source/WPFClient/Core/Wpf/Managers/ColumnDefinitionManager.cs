/*
 * Builds, caches and saves the per-view column layouts for the secrets grids: which columns are
 * shown, their widths and their display order. The first LoadColumnSettings call reads the JSON in
 * Settings.Default.ColumnSettings and restores it against the full column list from the metadata
 * provider. If there is nothing saved, the JSON cannot be used, or a saved list is empty, it
 * builds default layouts from the provider's per-view column lists instead. The built layouts are
 * kept in two shared fields: one holds the live filter collections, the other holds their
 * serialisable form. SaveColumnDefinitionSettings only works once a load has filled the first
 * field; it replaces one view's entry and writes the whole serialised set back to user settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Wpf.Properties;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Column = Dratanor.ConnectionManager.Wpf.Models.Column;
using ColumnDefinitionFilter = Dratanor.ConnectionManager.Wpf.Models.ColumnDefinitionFilter;
using ColumnDefinitionSettings = Dratanor.ConnectionManager.Wpf.Models.ColumnDefinitionSettings;
using ColumnSettingsToSave = Dratanor.ConnectionManager.Wpf.Models.ColumnSettingsToSave;
using ColumnToSave = Dratanor.ConnectionManager.Wpf.Models.ColumnToSave;

namespace Dratanor.ConnectionManager.Wpf.Managers;

public class ColumnDefinitionManager : IColumnDefinitionManager
{
    /// <summary>
    /// Enums are written as their names, no type metadata is emitted, and null properties are left
    /// out of the saved JSON.
    /// </summary>
    private static readonly JsonSerializerSettings jsonSerializerSettings = new()
    {
        Converters = new List<JsonConverter> {new Newtonsoft.Json.Converters.StringEnumConverter()},
        TypeNameHandling = TypeNameHandling.None,
        NullValueHandling = NullValueHandling.Ignore
    };

    private readonly ISecretsGridMetadataProvider secretsGridMetadataProvider;
    /// <summary>
    /// Cached live filters for every view; null until the first load, after which later loads reuse
    /// it instead of deserialising again.
    /// </summary>
    private ColumnDefinitionSettings columnDefinitionSettings;
    /// <summary>
    /// Serialisable mirror of the selected columns per view; this whole object is what
    /// SaveColumnDefinitionSettings writes, so every view is persisted on each save.
    /// </summary>
    private ColumnSettingsToSave columnSettingsToSave;

    public ColumnDefinitionManager()
    {
        // Resolves the provider from the MvvmCross IoC container, so it must be registered before
        // this manager is constructed.
        secretsGridMetadataProvider = Mvx.IoCProvider.GetSingleton<ISecretsGridMetadataProvider>();
    }

    /// <summary>
    /// Returns the live collection for viewName, which is the same instance held in the cache, so
    /// edits to it change the cached layout. An unrecognised view name gets a fresh empty
    /// collection that is not cached.
    /// </summary>
    public MvxObservableCollection<ColumnDefinitionFilter> LoadColumnSettings(string viewName)
    {
        var defaultColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
        // Starts true so that blank settings, or any failure below, fall through to building the
        // defaults.
        var needToInitialise = true;

        var valueFromSettings = Settings.Default.ColumnSettings;
        if (!string.IsNullOrWhiteSpace(valueFromSettings))
        {
            try
            {
                // Deserialisation and restore happen only while the cache is empty; later calls
                // skip straight to the completeness check using the cached objects.
                if (columnDefinitionSettings == null)
                {
                    // If this yields null, the first foreach below throws and the catch sends
                    // control to the defaults.
                    columnSettingsToSave =
                        JsonConvert.DeserializeObject<ColumnSettingsToSave>(valueFromSettings, jsonSerializerSettings);

                    columnDefinitionSettings = new ColumnDefinitionSettings();
                    columnDefinitionSettings.LocalStorageColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                    columnDefinitionSettings.SharedWithMeColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                    columnDefinitionSettings.FavoritesColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                    columnDefinitionSettings.SecretServerColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                    columnDefinitionSettings.RootColumns = new MvxObservableCollection<ColumnDefinitionFilter>();

                    // The local-storage list gets only the columns accepted by LocalStorageOnly,
                    // while the other three lists get every provider column, all starting
                    // unselected until saved entries mark them.
                    secretsGridMetadataProvider.AllColumns.ToList().ForEach(c =>
                    {
                        if (LocalStorageOnly(c.InternalName))
                        {
                            columnDefinitionSettings.LocalStorageColumns.Add(new ColumnDefinitionFilter
                                {IsSelected = false, ColumnDefinition = new Column(c)} );
                        }

                        columnDefinitionSettings.SecretServerColumns.Add(new ColumnDefinitionFilter
                            {IsSelected = false, ColumnDefinition = new Column(c)} );
                        columnDefinitionSettings.FavoritesColumns.Add(new ColumnDefinitionFilter
                            {IsSelected = false, ColumnDefinition = new Column(c)} );
                        columnDefinitionSettings.SharedWithMeColumns.Add(new ColumnDefinitionFilter
                            {IsSelected = false, ColumnDefinition = new Column(c)} );
                    });
                    // The root view holds a single filter built from the provider's first column;
                    // an empty AllColumns throws here and ends in the catch.
                    columnDefinitionSettings.RootColumns.Add(new ColumnDefinitionFilter
                        {IsSelected = true, ColumnDefinition = new Column(secretsGridMetadataProvider.AllColumns[0])});

                    // Each saved entry is matched by UnequalName, and the first match takes the
                    // saved width and display index and becomes selected. Saved names with no
                    // match are ignored, and columns that were not saved stay hidden.
                    foreach (var col in columnSettingsToSave.LocalStorageColumns)
                    {
                        var column = columnDefinitionSettings.LocalStorageColumns
                            .Where(c => c.ColumnDefinition.UnequalName == col.UnequalName).FirstOrDefault() ;
                        if (column != null)
                        {
                            column.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                            column.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                            column.IsSelected = true;
                        }
                    }

                    foreach (var col in columnSettingsToSave.SecretServerColumns)
                    {
                        var column = columnDefinitionSettings.SecretServerColumns
                            .Where(c => c.ColumnDefinition.UnequalName == col.UnequalName).FirstOrDefault() ;
                        if (column != null)
                        {
                            column.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                            column.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                            column.IsSelected = true;
                        }
                    }


                    foreach (var col in columnSettingsToSave.FavoritesColumns)
                    {
                        var column = columnDefinitionSettings.FavoritesColumns
                            .Where(c => c.ColumnDefinition.UnequalName == col.UnequalName).FirstOrDefault() ;
                        if (column != null)
                        {
                            column.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                            column.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                            column.IsSelected = true;
                        }
                    }


                    foreach (var col in columnSettingsToSave.SharedWithMeColumns)
                    {
                        var column = columnDefinitionSettings.SharedWithMeColumns
                            .Where(c => c.ColumnDefinition.UnequalName == col.UnequalName).FirstOrDefault() ;
                        if (column != null)
                        {
                            column.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                            column.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                            column.IsSelected = true;
                        }
                    }


                    // Each saved root entry is applied to the filter whose UnequalName is "Name",
                    // so with several entries the last width wins. If the single root column has
                    // another name, nothing is selected.
                    foreach (var col in columnSettingsToSave.RootColumns)
                    {
                        var column = columnDefinitionSettings.RootColumns
                            .Where(c => c.ColumnDefinition.UnequalName == "Name").FirstOrDefault() ;
                        if (column != null)
                        {
                            column.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                            column.IsSelected = true;
                        }
                    }
                }

                // A null collection or an empty saved list forces the defaults. A saved list that
                // is null makes ?.Count null, which does not equal 0, so it does not force them.
                // For example, JSON with "RootColumns": [] discards the restored layout and
                // rebuilds all five views.
                if (columnDefinitionSettings.FavoritesColumns == null ||
                    columnDefinitionSettings.LocalStorageColumns == null ||
                    columnDefinitionSettings.SecretServerColumns == null ||
                    columnDefinitionSettings.SharedWithMeColumns == null ||
                    columnDefinitionSettings.RootColumns == null ||
                    columnSettingsToSave.RootColumns?.Count == 0 ||
                    columnSettingsToSave.FavoritesColumns?.Count == 0 ||
                    columnSettingsToSave.SharedWithMeColumns?.Count == 0 ||
                    columnSettingsToSave.LocalStorageColumns?.Count == 0 ||
                    columnSettingsToSave.SecretServerColumns?.Count == 0)
                {
                    needToInitialise = true;
                }
                else
                {
                    needToInitialise = false;
                }
            }
            catch
            {
                needToInitialise = true;
            }
        }

        if (needToInitialise)
        {
            // Both cache fields are replaced together, so they stay in step. Nothing is written to
            // settings here; the defaults are stored only when a later save happens.
            columnSettingsToSave = new ColumnSettingsToSave();
            columnDefinitionSettings = new ColumnDefinitionSettings();
            columnDefinitionSettings.LocalStorageColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
            columnDefinitionSettings.SharedWithMeColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
            columnDefinitionSettings.FavoritesColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
            columnDefinitionSettings.SecretServerColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
            columnDefinitionSettings.RootColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
            // One counter per view gives each column its position in AllColumns order. For
            // example, with AllColumns [Name, FolderPath, Url], the local list gets display
            // indices 0, 1 and 2.
            var displayIndexLocal = 0;
            var displayIndexFav = 0;
            var displayIndexSS = 0;
            var displayIndexShared = 0;
            foreach (var columnDefinition in secretsGridMetadataProvider.AllColumns)
            {
                // A column is selected for a view when the provider's list for that view has a
                // column with the same UnequalName. The provider's entry, which may carry
                // different defaults, is preferred over the generic one when the Column is built.
                var selectedLocal = secretsGridMetadataProvider.LocalSecretsColumns
                    .Where(c => c.UnequalName == columnDefinition.UnequalName).Count() > 0;
                var colLocal = secretsGridMetadataProvider.LocalSecretsColumns
                    .Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                var selectedFav = secretsGridMetadataProvider.FavoriteSecretsColumns
                    .Where(c => c.UnequalName == columnDefinition.UnequalName).Count() > 0;
                var colFav = secretsGridMetadataProvider.FavoriteSecretsColumns
                    .Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                var selectedSharedWIth = secretsGridMetadataProvider.FavoriteSecretsColumns.Where(c => c.UnequalName == columnDefinition.UnequalName).Count() > 0;
                var colShared = secretsGridMetadataProvider.FavoriteSecretsColumns
                    .Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                var selectedSS = secretsGridMetadataProvider.SecretServerSecretsColumns.Where(c => c.UnequalName == columnDefinition.UnequalName).Count() > 0;
                var colSS = secretsGridMetadataProvider.SecretServerSecretsColumns
                    .Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                var selectedRoot = secretsGridMetadataProvider.RootColumns.Where(c => c.UnequalName == columnDefinition.UnequalName).Count() > 0;
                var colRoot = secretsGridMetadataProvider.RootColumns
                    .Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                // Continuing the example with LocalSecretsColumns [Name, Url]: Name is selected,
                // FolderPath is not, and Url is selected, each with the index from its counter.
                columnDefinitionSettings.LocalStorageColumns.Add(new ColumnDefinitionFilter
                    {
                        IsSelected = selectedLocal,
                        ColumnDefinition = new Column(colLocal ?? columnDefinition, displayIndexLocal++)
                    }
                );

                columnDefinitionSettings.FavoritesColumns.Add(new ColumnDefinitionFilter
                    {
                        IsSelected = selectedFav,
                        ColumnDefinition = new Column(colFav ?? columnDefinition, displayIndexFav++)
                    }
                );

                columnDefinitionSettings.SecretServerColumns.Add(new ColumnDefinitionFilter
                    {
                        IsSelected = selectedSS,
                        ColumnDefinition = new Column(colSS ?? columnDefinition, displayIndexSS++)
                    }
                );

                columnDefinitionSettings.SharedWithMeColumns.Add(new ColumnDefinitionFilter
                    {
                        IsSelected = selectedSharedWIth,
                        ColumnDefinition = new Column(colShared ?? columnDefinition, displayIndexShared++)
                    }
                );
                // Root columns get no display index here, and every provider column is added. This
                // differs from the restore path, which keeps only one root column.
                columnDefinitionSettings.RootColumns.Add(new ColumnDefinitionFilter
                {
                    IsSelected = selectedRoot,
                    ColumnDefinition = new Column(colRoot ?? columnDefinition)
                });
            }

            // Only selected columns that pass LocalStorageOnly are kept for saving. In the example
            // above, Url is dropped and the saved local list holds just Name. None of these
            // default lists record DisplayIndex.
            columnSettingsToSave.LocalStorageColumns = columnDefinitionSettings.LocalStorageColumns
                .Where(c => c.IsSelected && LocalStorageOnly(c.ColumnDefinition.InternalName))
                .Select(c => new ColumnToSave{ DefaultColumnWidth  = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName})
                .ToList();

            columnSettingsToSave.FavoritesColumns = columnDefinitionSettings.FavoritesColumns
                .Where(c => c.IsSelected)
                .Select(c => new ColumnToSave{ DefaultColumnWidth  = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName})
                .ToList();

            columnSettingsToSave.SharedWithMeColumns = columnDefinitionSettings.SharedWithMeColumns
                .Where(c => c.IsSelected)
                .Select(c => new ColumnToSave{ DefaultColumnWidth  = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName})
                .ToList();

            columnSettingsToSave.SecretServerColumns = columnDefinitionSettings.SecretServerColumns
                .Where(c => c.IsSelected)
                .Select(c => new ColumnToSave{ DefaultColumnWidth  = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName})
                .ToList();

            columnSettingsToSave.RootColumns = columnDefinitionSettings.RootColumns
                .Where(c => c.IsSelected)
                .Select(c => new ColumnToSave{ DefaultColumnWidth  = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName})
                .ToList();
        }

        // The view-name strings must match exactly, including "Favorits", which
        // SaveColumnDefinitionSettings also uses.
        switch (viewName)
        {
            case "LocalStorage":
                defaultColumns = columnDefinitionSettings.LocalStorageColumns;
                break;
            case "SecretServer":
                defaultColumns = columnDefinitionSettings.SecretServerColumns;
                break;
            case "SharedSecrets":
                defaultColumns = columnDefinitionSettings.SharedWithMeColumns;
                break;
            case "Favorits":
                defaultColumns = columnDefinitionSettings.FavoritesColumns;
                break;
            case "Root":
                defaultColumns = columnDefinitionSettings.RootColumns;
                break;
        }

        return defaultColumns;
    }

    /// <summary>
    /// Returns true only for these four internal names. It limits which columns the local-storage
    /// view lists when settings are restored, and which are saved for that view when the defaults
    /// are built.
    /// </summary>
    private bool LocalStorageOnly(string internalName)
    {
        if (new List<string>
            {
                "Name",
                "ConnectionType",
                "FolderPath",
                "ConnectionSource"
            }.Contains(internalName)
           )

        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Returns to the caller at the await, so the write finishes later on a pool thread. Any
    /// exception raised in the work is not passed back to the caller.
    /// </summary>
    public async void SaveColumnDefinitionSettings(string viewName,
        MvxObservableCollection<ColumnDefinitionFilter> columnsCollection)
    {
        List<ColumnToSave> collectionToSave = null;

        // Does nothing before a successful LoadColumnSettings or for a blank view name, so a save
        // cannot create settings on its own.
        if (columnDefinitionSettings != null && !string.IsNullOrWhiteSpace(viewName))
        {
            // The snapshot is taken on the calling thread before the hand-off. It keeps only
            // selected columns and, unlike the default lists, includes DisplayIndex.
            collectionToSave = columnsCollection
                .Where(c => c.IsSelected)
                .Select(c => new ColumnToSave
                {
                    DefaultColumnWidth = c.ColumnDefinition.DefaultColumnWidth,
                    UnequalName = c.ColumnDefinition.UnequalName,
                    DisplayIndex = c.ColumnDefinition.DisplayIndex
                }).ToList();

            await Task.Run(() =>
            {
                // The caller's collection instance becomes the cached one, so a later load for
                // this view returns that same object. An unknown name changes nothing but still
                // rewrites the settings.
                switch (viewName)
                {
                    case "LocalStorage":
                        columnDefinitionSettings.LocalStorageColumns = columnsCollection;
                        columnSettingsToSave.LocalStorageColumns = collectionToSave;
                        break;
                    case "SecretServer":
                        columnDefinitionSettings.SecretServerColumns = columnsCollection;
                        columnSettingsToSave.SecretServerColumns = collectionToSave;
                        break;
                    case "SharedSecrets":
                        columnDefinitionSettings.SharedWithMeColumns = columnsCollection;
                        columnSettingsToSave.SharedWithMeColumns = collectionToSave;
                        break;
                    case "Favorits":
                        columnDefinitionSettings.FavoritesColumns = columnsCollection;
                        columnSettingsToSave.FavoritesColumns = collectionToSave;
                        break;
                    case "Root":
                        columnDefinitionSettings.RootColumns = columnsCollection;
                        columnSettingsToSave.RootColumns = collectionToSave;
                        break;
                }

                // Serialises every view, not just the one saved, and Save persists it to the user
                // settings file read by LoadColumnSettings.
                var strJson = JsonConvert.SerializeObject(columnSettingsToSave, jsonSerializerSettings);
                Settings.Default.ColumnSettings = strJson;
                Settings.Default.Save();
            });
        }
    }
}
