using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.Tokens;

/// <summary>
/// The scope of permissions an application can request
/// </summary>
public enum HarmonyScope
{
    #region EPCIS

    /// <summary>
    /// Capture EPCIS Events.
    /// </summary>
    [HarmonyScopeInfo("EPCIS", "write:epcis", true,
        "Capture EPCIS events.",
        "write: EPCIS")]
    EpcisWrite,

    /// <summary>
    /// Retrieve any EPCIS Events.
    /// </summary>
    [HarmonyScopeInfo("EPCIS", "read:epcis", true,
        "Query EPCIS events and the available event types, dispositions and BizSteps of the repository.",
        "read: EPCIS")]
    EpcisRead,

    #endregion

    #region EPC Statuses

    /// <summary>
    /// Update the statuses of any EPCs.
    /// </summary>
    [HarmonyScopeInfo("EPC Status", "write:epcstatus", true,
        "Update EPC status information",
        "write: EPC Status")]
    EpcStatusWrite,

    /// <summary>
    /// Retrieve the statuses of any EPCs.
    /// </summary>
    [HarmonyScopeInfo("EPC Status", "read:epcstatus", true,
        "View EPC status information",
        "read: EPC Status")]
    EpcStatusRead,

    #endregion

    #region EPC Tracker

    /// <summary>
    /// Retrieve EPC Tracker Information.
    /// </summary>
    [HarmonyScopeInfo("EPC Tracker", "read:epctracker", true,
        "View EPC tracking information and history",
        "read: EPC Tracker")]
    EpcTrackerRead,

    #endregion

    #region Consolidations

    /// <summary>
    /// Retrieve Consolidation Information.
    /// </summary>
    [HarmonyScopeInfo("Consolidations", "read:consolidations", true,
        "View consolidation data and reports.")]
    ConsolidationRead,

    /// <summary>
    /// Modify Consolidation Information.
    /// </summary>
    [HarmonyScopeInfo("Consolidations", "write:consolidations", true,
        "Create and update consolidation data.")]
    ConsolidationWrite,

    #endregion

    #region Documents

    /// <summary>
    /// Modify single Documents.
    /// </summary>
    [HarmonyScopeInfo("Documents", "write:documents", true,
        "Create, replace and delete single documents.")]
    DocumentWrite,

    /// <summary>
    /// Retrieve Documents.
    /// </summary>
    [HarmonyScopeInfo("Documents", "read:documents", true,
        "View documents.")]
    DocumentRead,

    /// <summary>
    /// Modify Documents in bulk.
    /// </summary>
    [HarmonyScopeInfo("Documents", "manage:documents", true,
        "Create, replace, and delete documents in bulk.")]
    DocumentManagement,

    #endregion

    #region ReaderPoint

    /// <summary>
    /// Create, Modify the Configurations of Read Points.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "write:readpoints", true,
        "Create, update, and configure read points.",
        "write: Read Points")]
    ReadPointWrite,

    /// <summary>
    /// Retrieve the Configurations of Read Points.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "read:readpoints", true,
        "View read point configuration and status.",
        "read: Read Points")]
    ReadPointRead,

    /// <summary>
    /// Send Triggers to Read Points.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "write:readpoint:triggers", true,
        "Trigger a read point. For example, start and stop reading.",
        "write: Read Point Triggers")]
    ReadPointTriggerWrite,

    /// <summary>
    /// Retrieve Triggers of Read Points.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "read:readpoint:triggers", true,
        "View read point triggers that have been sent.",
        "read: Read Point Triggers")]
    ReadPointTriggerRead,

    /// <summary>
    /// Send Actions to Read Points.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "write:readpoint:actions", true,
        "Create read point actions. For example, a barcode read action.",
        "write: Read Point Actions")]
    ReadPointActionWrite,

    /// <summary>
    /// Retrieve Actions of Read Points.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "read:readpoint:actions", true,
        "View read point actions that have been sent.",
        "read: Read Point Actions")]
    ReadPointActionRead,

    /// <summary>
    /// Retrieve Read Point Screen Open Information.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "read:readpoint:screensopen", false)]
    ReadPointScreensOpenRead,

    /// <summary>
    /// Set Read Point Screen Open Information.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "write:readpoint:screensopen", false)]
    ReadPointScreensOpenWrite,

    /// <summary>
    /// Return the Read Point Log.
    /// </summary>
    [HarmonyScopeInfo("Read Points", "read:readpoint:logs", true,
        "View the application logs of a read point.",
        "read: Read Point Logs")]
    ReadPointLogRead,

    /// <summary>
    /// Sets the Read Point Log.
    /// </summary>
    [HarmonyScopeInfo("Read oints", "write:readpoint:logs", false)]
    ReadPointLogWrite,

    #endregion


    #region Applications

    /// <summary>
    /// View, Add Delete or Modify Application Details.
    /// </summary>
    [HarmonyScopeInfo("Applications", "manage:applications", false)]
    ApplicationManagement,

    /// <summary>
    /// Add or Modify Application Details.
    /// </summary>
    [HarmonyScopeInfo("Applications", "write:applications", false)]
    ApplicationWrite,

    /// <summary>
    /// View Application Details.
    /// </summary>
    [HarmonyScopeInfo("Applications", "read:applications", false)]
    ApplicationRead,

    #endregion


    #region Hooks

    /// <summary>
    /// Write access to hooks. Its group is "Hooks" and its scope key is "write:hooks". The public
    /// flag is false, and like the other non-public scopes it has no description or label. No
    /// explicit numbers are assigned in this enum, so each member's underlying integer comes from
    /// its position. Inserting, removing or reordering members here changes the value of every
    /// member after it, including the hook job scopes below.
    /// </summary>
    [HarmonyScopeInfo("Hooks", "write:hooks", false)]
    HookWrite,

    /// <summary>
    /// Read access to hooks, with the scope key "read:hooks" in the "Hooks" group. It is also
    /// marked non-public, unlike the hook job scopes that follow. The job scopes "write:hook:jobs"
    /// and "read:hook:jobs" are separate keys, so a scope check on "read:hooks" does not cover them
    /// unless other code maps one to the other.
    /// </summary>
    [HarmonyScopeInfo("Hooks", "read:hooks", false)]
    HookRead,

    /// <summary>
    /// Enqueue, kill or delete hook jobs.
    /// </summary>
    [HarmonyScopeInfo("Hooks", "write:hook:jobs", true,
        "Enqueue, kill and delete hook jobs.")]
    HookJobWrite,

    /// <summary>
    /// View hook jobs statuses and logs.
    /// </summary>
    [HarmonyScopeInfo("Hooks", "read:hook:jobs", true,
        "View hook job statuses and logs.")]
    HookJobRead,

    #endregion

    #region iD Cloud Integration

    /// <summary>
    /// Retrieve information from the iD Cloud.
    /// </summary>
    [HarmonyScopeInfo("iD Cloud Integration", "read:idcloudIntegration", false)]
    IdcloudIntegrationRead,

    /// <summary>
    /// Send post requests to the iD Cloud.
    /// </summary>
    [HarmonyScopeInfo("iD Cloud Integration", "write:idcloudIntegration", false)]
    IdcloudIntegrationWrite,

    #endregion

    #region Locations

    /// <summary>
    /// Create or Delete Locations.
    /// </summary>
    [HarmonyScopeInfo("Locations", "write:locations", true,
        "Create and update locations and sub-locations.")]
    LocationWrite,

    /// <summary>
    /// Retrieve locations and incoming sensor data.
    /// </summary>
    [HarmonyScopeInfo("Locations", "read:locations", true,
        "View location information.")]
    LocationRead,

    /// <summary>
    /// Retrieve location schedules.
    /// </summary>
    [HarmonyScopeInfo("Locations", "read:location:schedules", true,
        "View location schedules.")]
    LocationScheduleRead,

    /// <summary>
    /// Create and Update location schedules.
    /// </summary>
    [HarmonyScopeInfo("Locations", "write:location:schedules", true,
        "Create and update location schedules")]
    LocationScheduleWrite,

    /// <summary>
    /// Retrieve location maps.
    /// </summary>
    [HarmonyScopeInfo("Locations", "read:location:maps", true,
        "View location maps.")]
    LocationMapRead,

    /// <summary>
    /// Create and Update location maps.
    /// </summary>
    [HarmonyScopeInfo("Locations", "write:location:maps", true,
        "Create and update location maps.")]
    LocationMapWrite,

    #endregion

    #region MasterData

    /// <summary>
    /// View, Add, Delete or Modify Master Data.
    /// </summary>
    [HarmonyScopeInfo("Master Data", "write:masterdata", true,
        "Create, update and delete master data items.",
        "write: Master Data")]
    MasterDataWrite,

    /// <summary>
    /// View Master Data.
    /// </summary>
    [HarmonyScopeInfo("Master Data", "read:masterdata", true,
        "View master data items.",
        "read: Master Data")]
    MasterDataRead,

    #endregion

    #region Readers
    /// <summary>
    /// Associate/Disassociate a reader to/from a workspace.
    /// </summary>
    [HarmonyScopeInfo("Readers", "write:readers", true,
        "Associate/Disassociate a reader to/from a workspace.")]
    ReaderWrite,

    /// <summary>
    /// View readers associated to the workspace
    /// </summary>
    [HarmonyScopeInfo("Readers", "read:readers", true,
        "View the readers associated to the workspace")]
    ReaderRead,

    /// <summary>
    /// Send heartbeats and such from third party readers
    /// </summary>
    [HarmonyScopeInfo("Readers", "write:readers:thirdparty", true,
        "Send heartbeat messages from third party readers")]
    ReaderThirdPartyWrite,
    #endregion

    #region Serialisation

    /// <summary>
    /// Create serialisation ranges.
    /// </summary>
    [HarmonyScopeInfo("Serialisation", "write:serialisation", true,
        "Create serialisation ranges.")]
    SerialisationWrite,

    /// <summary>
    /// View serialisation ranges.
    /// </summary>
    [HarmonyScopeInfo("Serialisation", "read:serialisation", true,
        "View serialisation ranges.")]
    SerialisationRead,

    /// <summary>
    /// Request serial numbers from the most recent serialisation range.
    /// </summary>
    [HarmonyScopeInfo("Serialisation", "write:serialnumbers", true,
        "Request serial numbers from the most recent serialisation range.",
        "write: Serial Numbers")]
    SerialNumberWrite,

    #endregion


    #region API Tokens

    /// <summary>
    /// Retrieve API Tokens.
    /// </summary>
    [HarmonyScopeInfo("Api Tokens", "read:apitokens", false)]
    ApiTokenRead,

    /// <summary>
    /// Delete API Tokens.
    /// </summary>
    [HarmonyScopeInfo("Api Tokens", "write:apitokens", false)]
    ApiTokenWrite,

    #endregion

    #region Workspaces

    /// <summary>
    /// Retrieve Workspace.
    /// </summary>
    [HarmonyScopeInfo("Workspace", "read:workspace", false)]
    WorkspaceRead,
    /// <summary>
    /// Create and Change Workspace.
    /// </summary>
    [HarmonyScopeInfo("Workspace", "write:workspace", false)]
    WorkspaceWrite,

    /// <summary>
    /// Retrieve information about workspace's billings.
    /// </summary>
    [HarmonyScopeInfo("Workspace", "read:workspace:billing", false)]
    WorkspaceBillingRead,
    /// <summary>
    /// Change workspace's billings.
    /// </summary>
    [HarmonyScopeInfo("Workspace", "write:workspace:billing", false)]
    WorkspaceBillingWrite,


    /// <summary>
    /// Retrieve information about workspace's subscriptions.
    /// </summary>
    [HarmonyScopeInfo("Workspace", "read:workspace:subscription", false)]
    WorkspaceSubscriptionRead,
    /// <summary>
    /// Change workspace's subscriptions.
    /// </summary>
    [HarmonyScopeInfo("Workspace", "write:workspace:subscription", false)]
    WorkspaceSubscriptionWrite,

    #endregion

    #region Workspace Membership

    /// <summary>
    /// Retrieve workspace membership information.
    /// </summary>
    [HarmonyScopeInfo("Members", "read:members", false)]
    MembershipRead,

    /// <summary>
    /// Modify workspace membership information.
    /// </summary>
    [HarmonyScopeInfo("Members", "write:members", false)]
    MembershipWrite,

    #endregion
    #region Variables

    /// <summary>
    /// Retrieve variables
    /// </summary>
    [HarmonyScopeInfo("Variables", "read:variables", true,
        "View workspace variables.")]
    VariableRead,

    /// <summary>
    /// Modify variables
    /// </summary>
    [HarmonyScopeInfo("Variables", "write:variables", true,
        "Create, update and delete workspace variables.")]
    VariableWrite,

    #endregion

    #region Integration

    /// <summary>
    /// Send emails.
    /// </summary>
    [HarmonyScopeInfo("Integration", "write:email", true,
        "Send emails.")]
    EmailWrite,

    #endregion
    #region ThirdParty

    /// <summary>
    /// Post messages to third party integrations (such as webhooks, idcloud)
    /// </summary>
    [HarmonyScopeInfo("Third Party", "write:thirdparty", true,
        "Make POST requests to third party integrations, such as a webhook.",
        "write: Third Party")]
    ThirdPartyWrite,

    /// <summary>
    /// Read from third party integrations
    /// </summary>
    [HarmonyScopeInfo("Third Party", "read:thirdparty", false)]
    ThirdPartyRead,

    /// <summary>
    /// Api permission to retrieve idcloud information from third party integration
    /// </summary>
    [HarmonyScopeInfo("Third Party", "read:thirdparty:idcloud", false)]
    ThirdPartyIdcloudRead,

    #endregion

    #region TouchPoints

    /// <summary>
    /// Associate or disassociate touch point reader accounts to Harmony accounts.
    /// </summary>
    [HarmonyScopeInfo("Touch Points", "write:touchpoints", false)]
    TouchPointWrite,

    /// <summary>
    /// Disassociate Touch Points.
    /// </summary>
    [HarmonyScopeInfo("Touch Points", "disassociate:touchpoints", false)]
    TouchPointDisassociate,

    #endregion
    
    #region Overhead

    /// <summary>
    /// Capture overhead information about the workspace for logging.
    /// </summary>
    [HarmonyScopeInfo("Overhead", "read:overhead", false)]
    OverheadRead

    #endregion
}
