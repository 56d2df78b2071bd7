/*
 * Checks that TaskStatus and PackageTaskProgress keep their values through XmlSerializer round
 * trips. It also checks that CommonToolBox converts additional-restriction strings to a
 * restriction list and back, with a leading ! marking a mandatory entry.
 */
using System.IO;
using System.Xml.Serialization;
using Obrabex.Sdx.Common;
using Xunit;

public class TaskAndRestrictionTests
{
    [Fact]
    public void TaskStatusAndProgressSurviveTheirXml()
    {
        var status = new TaskStatus(StatusCode.Upload, StatusSubCode.Failed) { ErrorMessage = "disk full" };
        var ser = new XmlSerializer(typeof(TaskStatus));
        var sw = new StringWriter();
        ser.Serialize(sw, status);
        var back = (TaskStatus)ser.Deserialize(new StringReader(sw.ToString()));
        // ToString joins the code and subcode with a colon.
        Assert.Equal("Upload:Failed", back.ToString());
        Assert.Equal("disk full", back.ErrorMessage);

        var progress = new PackageTaskProgress(PackageProgressType.Upload);
        // After Update with 1000 of 1500 bytes, DoneBytes is 1000 and the state is Running, and
        // that state survives serialization.
        progress.Update(1000, 1500, 0, null);
        Assert.Equal(1000, progress.DoneBytes);
        Assert.Equal(PackageTaskState.Running, progress.State);
        var pser = new XmlSerializer(typeof(PackageTaskProgress));
        sw = new StringWriter();
        pser.Serialize(sw, progress);
        Assert.Equal(PackageTaskState.Running, ((PackageTaskProgress)pser.Deserialize(new StringReader(sw.ToString()))).State);
    }

    [Fact]
    public void AdditionalRestrictionsMarkMandatoryOnesWithABang()
    {
        var list = CommonToolBox.AdditionalRestrictionsToRestrictionList(new AdditionalRestrictions { Restrictions = new[] { "!ip=10.0.0.0/8", "country=GB" } });
        Assert.False(list[0].IsOptional);
        // The id is the text before '=' with the ! removed.
        Assert.Equal("ip", list[0].Id);
        Assert.True(list[1].IsOptional);
        Assert.Equal(new[] { "!ip=10.0.0.0/8", "country=GB" }, CommonToolBox.RestrictionListToAdditionalRestrictionString(list));
        // A null Restrictions array gives a null list, not an empty one.
        Assert.Null(CommonToolBox.AdditionalRestrictionsToRestrictionList(new AdditionalRestrictions()));
    }
}
