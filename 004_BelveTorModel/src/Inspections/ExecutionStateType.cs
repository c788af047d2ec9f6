/*
 * Four run states, numbered implicitly from PASSED (0) to NEVER_RUN (3).
 */
namespace BelveTor.Model.Inspections
{
    public enum ExecutionStateType : int
    {
        PASSED,
        FAILED,
        EXECUTING,
        NEVER_RUN
    };
}
