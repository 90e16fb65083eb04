namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Collections.Generic;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ReportScheduleModel
    {
        [JsonProperty("customParameterValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string CustomParameterValue { get; set; }
    
        [JsonProperty("endDateParameterSpecificDateValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? EndDateParameterSpecificDateValue { get; set; }
    
        [JsonProperty("endDateParameterValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string EndDateParameterValue { get; set; }
    
        [JsonProperty("folderParameterValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ReportParameterValue FolderParameterValue { get; set; }
    
        [JsonProperty("format", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReportFormat? Format { get; set; }
    
        [JsonProperty("groupParameterValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ReportParameterValue GroupParameterValue { get; set; }
    
        [JsonProperty("reportId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? ReportId { get; set; }
    
        [JsonProperty("reportName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ReportName { get; set; }
    
        [JsonProperty("schedule", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ScheduleViewModel Schedule { get; set; }
    
        [JsonProperty("scheduleReportId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? ScheduleReportId { get; set; }
    
        [JsonProperty("startDateParameterSpecificDateValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? StartDateParameterSpecificDateValue { get; set; }
    
        [JsonProperty("startDateParameterValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string StartDateParameterValue { get; set; }
    
        [JsonProperty("userParameterValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ReportParameterValue UserParameterValue { get; set; }
    
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ReportParameterValue
    {
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Object Value { get; set; }
    
        [JsonProperty("valueDisplayName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ValueDisplayName { get; set; }
    
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class Object
    {
    
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ScheduleViewModel
    {
        [JsonProperty("additionalEmailAddresses", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfString AdditionalEmailAddresses { get; set; }
    
        [JsonProperty("changeType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfScheduleChangeType ChangeType { get; set; }
    
        [JsonProperty("days", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32 Days { get; set; }
    
        [JsonProperty("emailGroups", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfReportSubscriberOf EmailGroups { get; set; }
    
        [JsonProperty("friday", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalBoolean Friday { get; set; }
    
        [JsonProperty("healthCheck", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfBoolean HealthCheck { get; set; }
    
        [JsonProperty("historySize", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32 HistorySize { get; set; }
    
        [JsonProperty("monday", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalBoolean Monday { get; set; }
    
        [JsonProperty("monthlyDay", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalScheduleMonthlyDayType MonthlyDay { get; set; }
    
        [JsonProperty("monthlyDayOfMonth", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32 MonthlyDayOfMonth { get; set; }
    
        [JsonProperty("monthlyDayOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalScheduleMonthlyDayOrderType MonthlyDayOrder { get; set; }
    
        [JsonProperty("monthlyDayOrderRecurrence", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32 MonthlyDayOrderRecurrence { get; set; }
    
        [JsonProperty("monthlyDayRecurrence", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32 MonthlyDayRecurrence { get; set; }
    
        [JsonProperty("monthlyScheduleType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalScheduleMonthlyType MonthlyScheduleType { get; set; }
    
        [JsonProperty("saturday", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalBoolean Saturday { get; set; }
    
        [JsonProperty("scheduleName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfString ScheduleName { get; set; }
    
        [JsonProperty("sendEmail", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfBoolean SendEmail { get; set; }
    
        [JsonProperty("sendEmailWithHighPriority", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfBoolean SendEmailWithHighPriority { get; set; }
    
        [JsonProperty("startingOn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfDateTime StartingOn { get; set; }
    
        [JsonProperty("sunday", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalBoolean Sunday { get; set; }
    
        [JsonProperty("thursday", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalBoolean Thursday { get; set; }
    
        [JsonProperty("tuesday", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalBoolean Tuesday { get; set; }
    
        [JsonProperty("wednesday", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalBoolean Wednesday { get; set; }
    
        [JsonProperty("weeks", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32 Weeks { get; set; }
    
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ViewFieldValueOfScheduleChangeType
    {
        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
    
        [JsonProperty("fieldInputType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string FieldInputType { get; set; }
    
        [JsonProperty("hasHistory", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasHistory { get; set; }
    
        [JsonProperty("helpLink", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HelpLink { get; set; }
    
        [JsonProperty("hidden", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Hidden { get; set; }
    
        [JsonProperty("hideOnView", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HideOnView { get; set; }
    
        [JsonProperty("isRequired", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsRequired { get; set; }
    
        [JsonProperty("label", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }
    
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    
        [JsonProperty("placeholder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Placeholder { get; set; }
    
        [JsonProperty("readOnly", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? ReadOnly { get; set; }
    
        [JsonProperty("readOnlyReason", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ReadOnlyReason { get; set; }
    
        [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SortOrder { get; set; }
    
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ScheduleChangeType? Value { get; set; }
    
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ViewFieldValueOfReportSubscriberOf
    {
        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
    
        [JsonProperty("fieldInputType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string FieldInputType { get; set; }
    
        [JsonProperty("hasHistory", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasHistory { get; set; }
    
        [JsonProperty("helpLink", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HelpLink { get; set; }
    
        [JsonProperty("hidden", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Hidden { get; set; }
    
        [JsonProperty("hideOnView", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HideOnView { get; set; }
    
        [JsonProperty("isRequired", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsRequired { get; set; }
    
        [JsonProperty("label", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }
    
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    
        [JsonProperty("placeholder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Placeholder { get; set; }
    
        [JsonProperty("readOnly", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? ReadOnly { get; set; }
    
        [JsonProperty("readOnlyReason", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ReadOnlyReason { get; set; }
    
        [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SortOrder { get; set; }
    
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ReportSubscriber> Value { get; set; }
    
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ReportSubscriber
    {
        [JsonProperty("displayName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }
    
        [JsonProperty("groupId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? GroupId { get; set; }
    
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ViewFieldValueOfOptionalBoolean
    {
        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
    
        [JsonProperty("fieldInputType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string FieldInputType { get; set; }
    
        [JsonProperty("hasHistory", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasHistory { get; set; }
    
        [JsonProperty("helpLink", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HelpLink { get; set; }
    
        [JsonProperty("hidden", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Hidden { get; set; }
    
        [JsonProperty("hideOnView", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HideOnView { get; set; }
    
        [JsonProperty("isRequired", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsRequired { get; set; }
    
        [JsonProperty("label", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }
    
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    
        [JsonProperty("placeholder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Placeholder { get; set; }
    
        [JsonProperty("readOnly", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? ReadOnly { get; set; }
    
        [JsonProperty("readOnlyReason", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ReadOnlyReason { get; set; }
    
        [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SortOrder { get; set; }
    
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Value { get; set; }
    
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ViewFieldValueOfOptionalScheduleMonthlyDayType
    {
        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
    
        [JsonProperty("fieldInputType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string FieldInputType { get; set; }
    
        [JsonProperty("hasHistory", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasHistory { get; set; }
    
        [JsonProperty("helpLink", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HelpLink { get; set; }
    
        [JsonProperty("hidden", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Hidden { get; set; }
    
        [JsonProperty("hideOnView", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HideOnView { get; set; }
    
        [JsonProperty("isRequired", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsRequired { get; set; }
    
        [JsonProperty("label", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }
    
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    
        [JsonProperty("placeholder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Placeholder { get; set; }
    
        [JsonProperty("readOnly", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? ReadOnly { get; set; }
    
        [JsonProperty("readOnlyReason", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ReadOnlyReason { get; set; }
    
        [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SortOrder { get; set; }
    
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    
    }
}
