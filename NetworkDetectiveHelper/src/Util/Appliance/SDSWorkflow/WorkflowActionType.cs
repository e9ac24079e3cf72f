/*
 * Workflow action kinds: None is 0, and Tech, EndUser and CreateTicket are implicitly 1, 2 and 3.
 */
namespace NetworkDetectiveHelper.Util.Appliance.SDSWorkflow
{
    public enum WorkflowActionType
    {
        None = 0,

        Tech,

        EndUser,

        CreateTicket
    }
}
