/*
 * Defines a fixed catalogue of grid column definitions and four preset column sets for a secrets
 * grid. Every name in the catalogue comes from StringDecryptor.Decrypt with an integer key, and
 * each preset is a list of those keys. The presets are resolved against the catalogue once, during
 * static initialization, by matching UnequalName. The constructor then exposes the catalogue and
 * the resolved presets through read-only properties, and every instance receives the same array
 * objects.
 */
using System.Linq;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Managers;

#nullable enable
namespace A;

/// <summary>
/// Holds no per-instance state, so any two instances return identical arrays from every property.
/// </summary>
internal sealed class SecretsGridMetadataProvider : ISecretsGridMetadataProvider
{
    /// <summary>
    /// Catalogue of 17 columns that every preset draws from. A preset picks an entry by the first
    /// catalogue entry whose UnequalName equals one of its names, so two entries with the same
    /// UnequalName would leave the later one unreachable. Only the entry decrypted from key 6528
    /// sets CanBeSorted to false.
    /// </summary>
    private static readonly ColumnDefinition[] ConfiguredColumns =
    [
        new()
        {
            // This entry uses key 1128 for all three names and is the only one that sets
            // CanBeHidden to false. Key 1128 is also the first name in every preset list below, so
            // each resolved preset starts with this column.
            UnequalName = StringDecryptor.Decrypt(1128),
            DisplayName = StringDecryptor.Decrypt(1128),
            InternalName = StringDecryptor.Decrypt(1128),
            DefaultColumnWidth = 270,
            CanBeHidden = false,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6364),
            DisplayName = StringDecryptor.Decrypt(6393),
            InternalName = StringDecryptor.Decrypt(6364),
            DefaultColumnWidth = 150,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6424),
            DisplayName = StringDecryptor.Decrypt(6449),
            InternalName = StringDecryptor.Decrypt(6480),
            DefaultColumnWidth = 150,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(1158),
            DisplayName = StringDecryptor.Decrypt(6505),
            InternalName = StringDecryptor.Decrypt(1158),
            DefaultColumnWidth = 200,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6528),
            DisplayName = StringDecryptor.Decrypt(6561),
            InternalName = StringDecryptor.Decrypt(6528),
            DefaultColumnWidth = 180,
            CanBeSorted = false
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6596),
            DisplayName = StringDecryptor.Decrypt(6621),
            InternalName = StringDecryptor.Decrypt(6596),
            DisplayType = ColumnDisplayType.PASSWORD,
            DefaultColumnWidth = 150,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6648),
            DisplayName = StringDecryptor.Decrypt(6679),
            InternalName = StringDecryptor.Decrypt(6648),
            DisplayType = ColumnDisplayType.LINK,
            DefaultColumnWidth = 160,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6712),
            DisplayName = StringDecryptor.Decrypt(6747),
            InternalName = StringDecryptor.Decrypt(6712),
            DisplayType = ColumnDisplayType.LINK,
            DefaultColumnWidth = 175,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6784),
            DisplayName = StringDecryptor.Decrypt(6805),
            InternalName = StringDecryptor.Decrypt(6784),
            DisplayType = ColumnDisplayType.LINK,
            DefaultColumnWidth = 120,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6828),
            DisplayName = StringDecryptor.Decrypt(6861),
            InternalName = StringDecryptor.Decrypt(6828),
            DisplayType = ColumnDisplayType.LINK,
            DefaultColumnWidth = 165,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6896),
            DisplayName = StringDecryptor.Decrypt(6927),
            InternalName = StringDecryptor.Decrypt(6896),
            DisplayType = ColumnDisplayType.LINK,
            DefaultColumnWidth = 163,
            CanBeSorted = true
        },
        new() { UnequalName = StringDecryptor.Decrypt(6960), DisplayName = StringDecryptor.Decrypt(6960), InternalName = StringDecryptor.Decrypt(6960), DisplayType = ColumnDisplayType.PASSWORD, DefaultColumnWidth = 150, CanBeSorted = true },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(6975),
            DisplayName = StringDecryptor.Decrypt(7014),
            InternalName = StringDecryptor.Decrypt(6975),
            DisplayType = ColumnDisplayType.LINK,
            DefaultColumnWidth = 220,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(7055),
            DisplayName = StringDecryptor.Decrypt(7094),
            InternalName = StringDecryptor.Decrypt(7055),
            DefaultColumnWidth = 250,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(7137),
            DisplayName = StringDecryptor.Decrypt(7162),
            InternalName = StringDecryptor.Decrypt(7137),
            DisplayType = ColumnDisplayType.LINK,
            DefaultColumnWidth = 135,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(7189),
            DisplayName = StringDecryptor.Decrypt(7189),
            InternalName = StringDecryptor.Decrypt(7189),
            DisplayType = ColumnDisplayType.TEXT,
            DefaultColumnWidth = 135,
            CanBeSorted = true
        },
        new()
        {
            UnequalName = StringDecryptor.Decrypt(7208),
            DisplayName = StringDecryptor.Decrypt(7208),
            InternalName = StringDecryptor.Decrypt(7208),
            DisplayType = ColumnDisplayType.TEXT,
            DefaultColumnWidth = 200,
            CanBeSorted = true
        }
    ];

    /// <summary>
    /// Each preset below lists UnequalName values, not catalogue positions. The order of names in a
    /// list is the order its columns appear in the resolved array.
    /// </summary>
    private static readonly string[] RootColumnsUnequalNames =
    [
        StringDecryptor.Decrypt(1128)
    ];

    /// <summary>
    /// Resolves to catalogue entries 0, 1 and 3, in that order.
    /// </summary>
    private static readonly string[] LocalSecretColumnNamesUnequalNames =
    [
        StringDecryptor.Decrypt(1128),
        StringDecryptor.Decrypt(6364),
        StringDecryptor.Decrypt(1158)
    ];

    /// <summary>
    /// Differs from the local preset only in its second name, key 6424. That catalogue entry has
    /// InternalName from key 6480, but matching uses UnequalName, so it is found through key 6424.
    /// </summary>
    private static readonly string[] SecretServerSecretsColumnNamesUnequalNames =
    [
        StringDecryptor.Decrypt(1128),
        StringDecryptor.Decrypt(6424),
        StringDecryptor.Decrypt(1158)
    ];

    /// <summary>
    /// Resolves to catalogue entries 0, 4, 1 and 3, in that order. The unsortable column therefore
    /// appears second here, even though it is fifth in the catalogue.
    /// </summary>
    private static readonly string[] FavoriteSecretsColumnNamesUnequalNames =
    [
        StringDecryptor.Decrypt(1128),
        StringDecryptor.Decrypt(6528),
        StringDecryptor.Decrypt(6364),
        StringDecryptor.Decrypt(1158)
    ];

    /// <summary>
    /// C# runs static field initializers in textual order. These calls therefore need
    /// ConfiguredColumns and the name arrays declared above them; if moved higher, SelectColumns
    /// would read null fields and type initialization would fail.
    /// </summary>
    private static readonly ColumnDefinition[] RootColumnDefinitions = SelectColumns(RootColumnsUnequalNames);
    private static readonly ColumnDefinition[] LocalSecretsColumnDefinitions = SelectColumns(LocalSecretColumnNamesUnequalNames);
    private static readonly ColumnDefinition[] SecretServerSecretsColumnDefinitions = SelectColumns(SecretServerSecretsColumnNamesUnequalNames);
    private static readonly ColumnDefinition[] FavoriteSecretsColumnDefinitions = SelectColumns(FavoriteSecretsColumnNamesUnequalNames);

    /// <summary>
    /// Copies references to the static arrays, not copies of them. Writing to an element of any
    /// property array changes what every instance sees.
    /// </summary>
    public SecretsGridMetadataProvider()
    {
        AllColumns = ConfiguredColumns;
        RootColumns = RootColumnDefinitions;
        LocalSecretsColumns = LocalSecretsColumnDefinitions;
        SecretServerSecretsColumns = SecretServerSecretsColumnDefinitions;
        FavoriteSecretsColumns = FavoriteSecretsColumnDefinitions;
    }

    /// <summary>
    /// Exposes the whole catalogue in declaration order, including columns that belong to no
    /// preset.
    /// </summary>
    public ColumnDefinition[] AllColumns { get; }
    public ColumnDefinition[] RootColumns { get; }
    public ColumnDefinition[] LocalSecretsColumns { get; }
    public ColumnDefinition[] SecretServerSecretsColumns { get; }
    public ColumnDefinition[] FavoriteSecretsColumns { get; }

    /// <summary>
    /// Returns one element per input name, in input order. A name repeated in the input yields the
    /// same column twice.
    /// </summary>
    private static ColumnDefinition[] SelectColumns(string[] unequalNames)
    {
        // FirstOrDefault compares strings with ==, which is ordinal and case-sensitive. A name
        // with no catalogue match produces a null element; the ! operator only silences the
        // nullable warning and adds no check.
        return unequalNames
            .Select(name => ConfiguredColumns.FirstOrDefault(column => column.UnequalName == name)!)
            .ToArray();
    }
}
