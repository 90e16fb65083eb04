/*
 * Models a detailed secret response. SecretInternalResponse gathers one wrapper object per secret
 * property, a list of Field entries, a list of Launcher entries and a few flat values. Most
 * wrappers repeat one shape: a value whose type differs by class, followed by label, name,
 * description, readOnly, placeholder, hidden, hideOnView, hasHistory, isRequired, readOnlyReason
 * and helpLink. The classes hold data only, so they share no state and need no call order. A
 * non-nullable int or bool reads as 0 or false when unset, while nullable and object properties
 * read as null.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// Wraps a string value. Unlike most wrappers here, hasHistory and isRequired are typed bool?
    /// instead of object, so they can be read as flags directly.
    /// </summary>
    class Name
    {
        public string value { get; set; }
        public string label { get; set; }
        public object name { get; set; }
        public string description { get; set; }
        public object readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public bool? hasHistory { get; set; }
        public bool? isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a nullable boolean value, so null stays distinct from an explicit false.
    /// </summary>
    class EnableInheritSecretPolicy
    {
        public bool? value { get; set; }
        public string label { get; set; }
        public object name { get; set; }
        public string description { get; set; }
        public object readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a value typed object, so callers must check its runtime type; its name is a string
    /// here, unlike in Name and Site.
    /// </summary>
    class SecretPolicy
    {
        public object value { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public object readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a non-nullable int value, so an unset site reads as 0, while Folder uses int? and
    /// reads as null. For example, a response with no site value gives site.value == 0.
    /// </summary>
    class Site
    {
        public int value { get; set; }
        public string label { get; set; }
        public object name { get; set; }
        public string description { get; set; }
        public bool? readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Has the same shape as Site with an int value, except that name is a string here.
    /// </summary>
    class Template
    {
        public int value { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool? readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a nullable boolean value for the active state.
    /// </summary>
    class Active
    {
        public bool? value { get; set; }
        public string label { get; set; }
        public object name { get; set; }
        public string description { get; set; }
        public object readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Describes one entry of SecretInternalResponse.fields. Beyond the shared shape it adds slug
    /// and type strings, dropDownOptions typed object and a nullable passwordRequirementId. Its
    /// value is a string whatever the type is, and hideOnView, hasHistory and isRequired are bool?.
    /// </summary>
    class Field
    {
        public string slug { get; set; }
        public string type { get; set; }
        public object dropDownOptions { get; set; }
        /// <summary>
        /// Nullable, so a field with no requirement id reads as null instead of 0.
        /// </summary>
        public int? passwordRequirementId { get; set; }
        public string value { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public object readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public bool? hideOnView { get; set; }
        public bool? hasHistory { get; set; }
        public bool? isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a nullable int value, so a missing folder reads as null and stays distinct from an id
    /// of 0.
    /// </summary>
    class Folder
    {
        public int? value { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public object readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a nullable boolean value; readOnly is bool? here.
    /// </summary>
    class IsOutOfSync
    {
        public bool? value { get; set; }
        public string label { get; set; }
        public object name { get; set; }
        public string description { get; set; }
        public bool? readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a string value. readOnly is a plain bool, the only wrapper in this set where it is
    /// neither nullable nor object, so an unset flag reads as false.
    /// </summary>
    class LastHeartBeatStatus
    {
        public string value { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a value typed object, so a caller must inspect its runtime type before reading it.
    /// </summary>
    class LastHeartBeatCheck
    {
        public object value { get; set; }
        public string label { get; set; }
        public object name { get; set; }
        public string description { get; set; }
        public bool? readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a nullable boolean value with a string name.
    /// </summary>
    class HeartbeatEnabled
    {
        public bool? value { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool? readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Wraps a string value. Its label, name and description are typed object here, unlike the
    /// string label in every other wrapper.
    /// </summary>
    class Expiration
    {
        public string value { get; set; }
        public object label { get; set; }
        public object name { get; set; }
        public object description { get; set; }
        public object readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Is one entry of SecretInternalResponse.launchers, giving a name, a type id, an image path
    /// and a nullable isRecorded flag; it does not follow the wrapper shape.
    /// </summary>
    class Launcher
    {
        public string name { get; set; }
        public int typeId { get; set; }
        public string imagePath { get; set; }
        public bool? isRecorded { get; set; }
    }

    /// <summary>
    /// Wraps a nullable boolean value with a string name and a bool? readOnly.
    /// </summary>
    class AutoChangePassword
    {
        public bool? value { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool? readOnly { get; set; }
        public object placeholder { get; set; }
        public bool? hidden { get; set; }
        public object hideOnView { get; set; }
        public object hasHistory { get; set; }
        public object isRequired { get; set; }
        public object readOnlyReason { get; set; }
        public object helpLink { get; set; }
    }

    /// <summary>
    /// Ties the wrappers together at the top level. The id is a plain int, while the flat flags
    /// isFavorite, canGenerateSshKey and isTotpEnabled are bool? and read as null when unset.
    /// </summary>
    class SecretInternalResponse
    {
        public int id { get; set; }
        public Name name { get; set; }
        public EnableInheritSecretPolicy enableInheritSecretPolicy { get; set; }
        public SecretPolicy secretPolicy { get; set; }
        public Site site { get; set; }
        public Template template { get; set; }
        public Active active { get; set; }
        /// <summary>
        /// Each Field carries its own slug; the list is null, not empty, when it is never set.
        /// </summary>
        public List<Field> fields { get; set; }
        public Folder folder { get; set; }
        public IsOutOfSync isOutOfSync { get; set; }
        public object outOfSyncReason { get; set; }
        public LastHeartBeatStatus lastHeartBeatStatus { get; set; }
        public LastHeartBeatCheck lastHeartBeatCheck { get; set; }
        public HeartbeatEnabled heartbeatEnabled { get; set; }
        public Expiration expiration { get; set; }
        /// <summary>
        /// Null when never set; otherwise holds one Launcher per entry.
        /// </summary>
        public List<Launcher> launchers { get; set; }
        public bool? isFavorite { get; set; }
        public AutoChangePassword autoChangePassword { get; set; }
        public bool? canGenerateSshKey { get; set; }
        /// <summary>
        /// slugPrivateKey is a string, while slugPublicKey and totpPasswordSlug are typed object,
        /// so only this one can be read as text without a type check.
        /// </summary>
        public string slugPrivateKey { get; set; }
        public object slugPublicKey { get; set; }
        public bool? isTotpEnabled { get; set; }
        public object totpPasswordSlug { get; set; }
    }
}
