/*
 * Shared string names identifying three kinds of task, readable by any caller.
 */
namespace Obrabex.Libraries.TaskManager
{
    public static class TaskTypes {
        public static string RegisterPackage = "taskRegisterPackage";
        public static string Upload = "taskUpload";
        public static string OutlookLft = "taskOutlookUpload";
    }
}
