using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class PagingOfSshCommandMenuAuditSummaryModel {
        
        public PagingOfSshCommandMenuAuditSummaryModel() {
        }
        
        [JsonProperty("batchCount", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? BatchCount { get; set; }
        
        [JsonProperty("currentPage", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? CurrentPage { get; set; }
        
        [JsonProperty("hasNext", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? HasNext { get; set; }
        
        [JsonProperty("hasPrev", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? HasPrev { get; set; }
        
        [JsonProperty("nextSkip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? NextSkip { get; set; }
        
        [JsonProperty("pageCount", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? PageCount { get; set; }
        
        [JsonProperty("prevSkip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? PrevSkip { get; set; }
        
        [JsonProperty("records", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SshCommandMenuAuditSummaryModel> Records { get; set; }
        
        [Newtonsoft.Json.JsonProperty("severity", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Severity? Severity { get; set; }
        
        [JsonProperty("skip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Skip { get; set; }
        
        [JsonProperty("sortBy", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Sort> SortBy { get; set; }
        
        [JsonProperty("success", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? Success { get; set; }
        
        [JsonProperty("take", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Take { get; set; }
        
        [JsonProperty("total", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Total { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandMenuAuditSummaryModel {
        
        public SshCommandMenuAuditSummaryModel() {
        }
        
        [JsonProperty("action", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Action { get; set; }
        
        [JsonProperty("dateRecorded", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.DateTime? DateRecorded { get; set; }
        
        [JsonProperty("newCommands", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string NewCommands { get; set; }
        
        [JsonProperty("notes", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Notes { get; set; }
        
        [JsonProperty("oldCommands", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string OldCommands { get; set; }
        
        [JsonProperty("sshCommandMenuName", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string SshCommandMenuName { get; set; }
        
        [JsonProperty("userDisplayName", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string UserDisplayName { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class PagingOfSshCommandItemAuditSummaryModel {
        
        public PagingOfSshCommandItemAuditSummaryModel() {
        }
        
        [JsonProperty("batchCount", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? BatchCount { get; set; }
        
        [JsonProperty("currentPage", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? CurrentPage { get; set; }
        
        [JsonProperty("hasNext", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? HasNext { get; set; }
        
        [JsonProperty("hasPrev", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? HasPrev { get; set; }
        
        [JsonProperty("nextSkip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? NextSkip { get; set; }
        
        [JsonProperty("pageCount", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? PageCount { get; set; }
        
        [JsonProperty("prevSkip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? PrevSkip { get; set; }
        
        [JsonProperty("records", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SshCommandItemAuditSummaryModel> Records { get; set; }
        
        [Newtonsoft.Json.JsonProperty("severity", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Severity? Severity { get; set; }
        
        [JsonProperty("skip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Skip { get; set; }
        
        [JsonProperty("sortBy", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Sort> SortBy { get; set; }
        
        [JsonProperty("success", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? Success { get; set; }
        
        [JsonProperty("take", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Take { get; set; }
        
        [JsonProperty("total", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Total { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandItemAuditSummaryModel {
        
        public SshCommandItemAuditSummaryModel() {
        }
        
        [JsonProperty("action", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Action { get; set; }
        
        [JsonProperty("dateRecorded", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.DateTime? DateRecorded { get; set; }
        
        [JsonProperty("itemName", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string ItemName { get; set; }
        
        [JsonProperty("itemType", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string ItemType { get; set; }
        
        [JsonProperty("newCommands", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string NewCommands { get; set; }
        
        [JsonProperty("notes", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Notes { get; set; }
        
        [JsonProperty("oldCommands", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string OldCommands { get; set; }
        
        [JsonProperty("userDisplayName", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string UserDisplayName { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandMenuModel {
        
        public SshCommandMenuModel() {
        }
        
        [JsonProperty("active", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? Active { get; set; }
        
        [JsonProperty("description", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Description { get; set; }
        
        [JsonProperty("name", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("sshCommandMenuGuid", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Guid? SshCommandMenuGuid { get; set; }
        
        [JsonProperty("sshCommandMenuId", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? SshCommandMenuId { get; set; }
        
        [JsonProperty("sshCommands", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string SshCommands { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandMenuPatchArgs {
        
        public SshCommandMenuPatchArgs() {
        }
        
        [JsonProperty("data", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public SshCommandMenuPatchModel Data { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandMenuPatchModel {
        
        public SshCommandMenuPatchModel() {
        }
        
        [JsonProperty("active", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public UpdateFieldValueOfBoolean Active { get; set; }
        
        [JsonProperty("description", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public UpdateFieldValueOfString Description { get; set; }
        
        [JsonProperty("name", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public UpdateFieldValueOfString Name { get; set; }
        
        [JsonProperty("sshCommandMenuGuid", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Guid? SshCommandMenuGuid { get; set; }
        
        [JsonProperty("sshCommandMenuId", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? SshCommandMenuId { get; set; }
        
        [JsonProperty("sshCommands", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public UpdateFieldValueOfString SshCommands { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandMenuStateModel {
        
        public SshCommandMenuStateModel() {
        }
        
        [Newtonsoft.Json.JsonProperty("actions", ItemConverterType=typeof(Newtonsoft.Json.Converters.StringEnumConverter), Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SshCommandMenuActions> Actions { get; set; }
        
        [JsonProperty("viewPolicy", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? ViewPolicy { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandMenuCreateArgs {
        
        public SshCommandMenuCreateArgs() {
        }
        
        [JsonProperty("data", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public SshCommandMenuCreateModel Data { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandMenuCreateModel {
        
        public SshCommandMenuCreateModel() {
        }
        
        [JsonProperty("active", Required=Required.DisallowNull, NullValueHandling=NullValueHandling.Ignore)]
        public bool Active { get; set; }
        
        [JsonProperty("description", Required=Required.DisallowNull, NullValueHandling=NullValueHandling.Ignore)]
        public string Description { get; set; }
        
        [JsonProperty("name", Required=Required.DisallowNull, NullValueHandling=NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("sshCommands", Required=Required.DisallowNull, NullValueHandling=NullValueHandling.Ignore)]
        public string SshCommands { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class PagingOfTeamDetailModel {
        
        public PagingOfTeamDetailModel() {
        }
        
        [JsonProperty("batchCount", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? BatchCount { get; set; }
        
        [JsonProperty("currentPage", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? CurrentPage { get; set; }
        
        [JsonProperty("hasNext", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? HasNext { get; set; }
        
        [JsonProperty("hasPrev", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? HasPrev { get; set; }
        
        [JsonProperty("nextSkip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? NextSkip { get; set; }
        
        [JsonProperty("pageCount", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? PageCount { get; set; }
        
        [JsonProperty("prevSkip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? PrevSkip { get; set; }
        
        [JsonProperty("records", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<TeamDetailModel> Records { get; set; }
        
        [Newtonsoft.Json.JsonProperty("severity", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Severity? Severity { get; set; }
        
        [JsonProperty("skip", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Skip { get; set; }
        
        [JsonProperty("sortBy", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Sort> SortBy { get; set; }
        
        [JsonProperty("success", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? Success { get; set; }
        
        [JsonProperty("take", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Take { get; set; }
        
        [JsonProperty("total", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Total { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class TeamDetailModel {
        
        public TeamDetailModel() {
        }
        
        [JsonProperty("active", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? Active { get; set; }
        
        [JsonProperty("domainId", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? DomainId { get; set; }
        
        [JsonProperty("shouldRestrictLists", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? ShouldRestrictLists { get; set; }
        
        [JsonProperty("shouldRestrictSites", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public bool? ShouldRestrictSites { get; set; }
        
        [JsonProperty("teamDescription", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string TeamDescription { get; set; }
        
        [JsonProperty("teamId", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? TeamId { get; set; }
        
        [JsonProperty("teamName", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string TeamName { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class TeamCreateArgs {
        
        public TeamCreateArgs() {
        }
        
        [JsonProperty("domainId", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? DomainId { get; set; }
        
        [JsonProperty("teamDescription", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string TeamDescription { get; set; }
        
        [JsonProperty("teamName", Required=Required.DisallowNull, NullValueHandling=NullValueHandling.Ignore)]
        public string TeamName { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class TeamDetailUpdateModel {
        
        public TeamDetailUpdateModel() {
        }
        
        [JsonProperty("active", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalBoolean Active { get; set; }
        
        [JsonProperty("domainId", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalInt32 DomainId { get; set; }
        
        [JsonProperty("teamDescription", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public UpdateFieldValueOfString TeamDescription { get; set; }
        
        [JsonProperty("teamName", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public UpdateFieldValueOfString TeamName { get; set; }
    }
}
