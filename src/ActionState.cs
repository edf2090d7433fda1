/*
 * Outcome of an upgrade step: still pending, succeeded, or failed.
 */
namespace UpgradeWizard
{
    public enum ActionState
    {
        Pending,
        Success,
        Failed
    }
}
