/*
 * Declares a flat bag of connection settings, every value a nullable string, in the file-scoped
 * Mappings namespace rather than the RdcMan models' namespace, so code using it must import
 * Mappings.
 */
namespace Mappings;

/// <summary>
/// Internal and sealed, so only this assembly can use it and nothing can derive from it; unlike the
/// RdcMan models it carries no XML attributes.
/// </summary>
internal sealed class ConnectionSettings2
{
    public string? Name                    { get; set; }
    public string? DisplayName             { get; set; }
    public string? Port                    { get; set; }
    public string? UserName                { get; set; }
    public string? Domain                  { get; set; }
    public string? Password                { get; set; }
    public string? SameSizeAsClientArea    { get; set; }
    public string? Width                   { get; set; }
    public string? Height                  { get; set; }
    public string? FullScreen              { get; set; }
    public string? ColorDepth              { get; set; }
    public string? RedirectClipboard       { get; set; }
    public string? ConnectToConsole        { get; set; }
    public string? RedirectDrives          { get; set; }
    public string? RedirectPrinters        { get; set; }
    public string? RedirectSmartCards      { get; set; }
    public string? AudioRedirection        { get; set; }
    public string? AudioCaptureRedirection { get; set; }
}
