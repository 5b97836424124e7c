using System.IO;
using System.Linq;
using BelveNex.Constructs.v10;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class TaskTests
    {
        [Fact]
        public void TasksAreCreatedSyncAndThroughEveryAsyncOverload()
        {
            using (TestSession s = new TestSession())
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                // The last argument is true here, while TestSession.AddTask passes false; this
                // sync add logs a ListRefreshed line for the new task's ID with the flag False.
                ManagedTaskConstruct sync = s.Manager.AddTask(s.ID, new ManagedTaskConstruct { ParentID = s.ID, Name = "Sync" }, string.Empty, true);
                // The connection ID is passed as the parent, yet the returned task carries
                // RootParentID; the listing checked below still pairs Sync with s.ID.
                Assert.Equal(TestSession.RootParentID, sync.ParentID);
                Assert.True(s.Log.Has("ListRefreshed|" + sync.ID + "|False"));

                // Four overloads in turn: connection, folder ID and name; connection and
                // construct; folder ID and name alone; construct and password alone. The ones
                // without a connection ID act on the session's only connection, which
                // TestHost.Connect made current.
                s.Manager.RequestTaskCreationAsync(s.ID, a.ID, "One", string.Empty);
                s.Manager.RequestTaskCreationAsync(s.ID, new ManagedTaskConstruct { ParentID = a.ID, Name = "Two" }, string.Empty);
                s.Manager.RequestTaskCreationAsync(a.ID, "Three", string.Empty);
                s.Manager.RequestTaskCreationAsync(new ManagedTaskConstruct { ParentID = s.ID, Name = "Four" }, "pw");

                // Each async creation logs a ListRefreshed line ending in True, so four such lines
                // mean all four replies have come; ListContent then keeps the order of the
                // requests.
                Assert.True(TestHost.WaitFor(() => s.Log.Lines.Count(l => l.StartsWith("ListRefreshed|") && l.EndsWith("|True")) == 4));
                Assert.Equal(5, s.Manager.ListContent.Count);
                Assert.Equal(new[] { "Sync " + s.ID, "One " + a.ID, "Two " + a.ID, "Three " + a.ID, "Four " + s.ID }, s.Manager.ListContent.Select(c => c.Name + " " + c.ParentID));
                // Index 4 is Four, the only task created with a non-empty password.
                Assert.True(s.Manager.ListContent[4].PasswordProtectedWrite);
            }
        }

        [Fact]
        public void TasksAreModifiedAsyncAndSync()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct t = s.AddTask(s.ID, "T", "pw");
                // After the listing, ListContent holds only T, so index 0 is the task whose name
                // is checked below.
                s.List(s.ID);

                // The async modify logs ListRefreshed with the task ID and False; after it, both
                // the list entry and a fresh read from the service show the new name and Enabled
                // state.
                s.Manager.RequestTaskModificationAsync(new ManagedTaskConstruct { ID = t.ID, Name = "T2", Enabled = false }, "pw");
                Assert.True(s.Log.WaitFor("ListRefreshed|" + t.ID + "|False"));
                Assert.Equal("T2", s.Manager.ListContent[0].Name);
                Assert.False(s.Manager.GetTaskConstruct(s.ID, t.ID, "pw").Enabled);
                // Cleared so that the whole log can be compared exactly after the two sync calls.
                s.Log.Clear();

                s.Manager.RequestTaskModification(new ManagedTaskConstruct { ID = t.ID, Name = "T3", Enabled = true }, "pw");
                // With the wrong password the sync modify logs ShowErrorMessage with the modify
                // title and "Invalid password", and the name stays T3.
                s.Manager.RequestTaskModification(new ManagedTaskConstruct { ID = t.ID, Name = "X", Enabled = true }, "wrong");

                Assert.Equal(new[] { "ListRefreshed|" + t.ID + "|False", "ShowErrorMessage|" + TestSession.Text("TaskServiceOperationWindowTitleTaskModify") + "|Invalid password" }, s.Log.Lines);
                Assert.Equal("T3", s.Manager.ListContent[0].Name);
            }
        }

        [Fact]
        public void TaskIsReadSyncAndAFailedAsyncReadIsShown()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct t = s.AddTask(s.ID, "T", "pw");

                // An empty password is enough to read this password-protected task, and the result
                // still reports PasswordProtectedWrite as true.
                ManagedTaskConstruct read = s.Manager.GetTaskConstruct(s.ID, t.ID, string.Empty);
                s.Manager.GetTaskConstructAsync(s.ID, t.ID, string.Empty);
                // The unknown ID logs ShowErrorMessage with the get title and "Object not found";
                // Assert.Single below checks that only one error line is logged.
                s.Manager.GetTaskConstructAsync(s.ID, "{no such task}", string.Empty);

                Assert.Equal("T " + TestSession.RootParentID + " True", read.Name + " " + read.ParentID + " " + read.PasswordProtectedWrite);
                Assert.True(s.Log.WaitFor("ShowErrorMessage|" + TestSession.Text("TaskServiceOperationWindowTitleTaskGet") + "|Object not found"));
                Assert.Single(s.Log.Lines, l => l.StartsWith("ShowErrorMessage"));
            }
        }

        [Fact]
        public void TaskPasswordIsValidatedRightAndWrong()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct t = s.AddTask(s.ID, "T", "pw");

                Assert.True(s.Manager.IsValidTaskPassword(s.ID, t.ID, "pw"));
                // The overload without a connection ID is used for the wrong-password case.
                Assert.False(s.Manager.IsValidTaskPassword(t.ID, "wrong"));
            }
        }

        [Fact]
        public void TaskFileIsEncryptedWithItsPasswordOnly()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct t = s.AddTask(s.ID, "T", "pw");

                // The wrong-password change fails with "Invalid password" and leaves the first
                // change in place, so after the error the task reads back as Encrypted.
                s.Manager.RequestTaskFileEncyptionChangedAsync(t.ID, "pw", true);
                s.Manager.RequestTaskFileEncyptionChangedAsync(t.ID, "wrong", false);

                Assert.True(s.Log.WaitFor("ShowErrorMessage|" + TestSession.Text("TaskServiceOperationWindowTitleTaskModify") + "|Invalid password"));
                Assert.True(s.Manager.GetTaskConstruct(s.ID, t.ID, "pw").Encrypted);
            }
        }

        [Fact]
        public void TasksAreDisabledAndEnabled()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct t1 = s.AddTask(s.ID, "T1");
                ManagedTaskConstruct t2 = s.AddTask(s.ID, "T2", "pw");

                // Access pairs each ID with its own password. Disabling both tasks in one request
                // logs TreeRefreshed with an empty ID and False.
                s.Manager.RequestTaskEnabledChangedAsync(TestSession.Access(t1.ID, string.Empty, t2.ID, "pw"), false);
                Assert.True(s.Log.WaitFor("TreeRefreshed||False"));
                Assert.False(s.Manager.GetTaskConstruct(s.ID, t1.ID, string.Empty).Enabled || s.Manager.GetTaskConstruct(s.ID, t2.ID, string.Empty).Enabled);
                s.Log.Clear();

                // This overload also takes the connection ID. Re-enabling T1 alone logs the same
                // TreeRefreshed line, which is why the log was cleared first.
                s.Manager.RequestTaskEnabledChangedAsync(s.ID, TestSession.Access(t1.ID, string.Empty), true);
                Assert.True(s.Log.WaitFor("TreeRefreshed||False"));
                Assert.True(s.Manager.GetTaskConstruct(s.ID, t1.ID, string.Empty).Enabled);
            }
        }

        [Fact]
        public void TasksAreDeletedAndAProtectedOneWithAWrongPasswordStays()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct t1 = s.AddTask(s.ID, "T1");
                ManagedTaskConstruct t2 = s.AddTask(s.ID, "T2", "pw");

                // T1 has no password and is removed; T2, given a wrong password, stays. The
                // failure comes as one ShowErrorMessages line that names the task, and
                // TreeRefreshed is still logged after the partial removal.
                s.Manager.RequestTasksRemovalAsync(s.ID, TestSession.Access(t1.ID, string.Empty, t2.ID, "wrong"), true);

                Assert.True(s.Log.WaitFor("ShowErrorMessages|" + TestSession.Text("TaskServiceOperationWindowTitleTaskDelete") + "|Invalid password: T2"));
                Assert.True(s.Log.Has("TreeRefreshed||False"));
                Assert.Equal(new[] { "T2" }, s.Manager.GetFolderTasks(s.ID, s.ID, false).Select(t => t.Name));
            }
        }

        [Fact]
        public void TaskStepsAreSavedWithThePassword()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct t = s.AddTask(s.ID, "T", "pw");
                string file = Path.GetTempFileName();

                // The first update stores the steps XML. The second, with a wrong password, is
                // rejected under the save-step title, so the export still shows the first steps.
                s.Manager.RequestTaskStepsUpdateAsync(s.ID, t.ID, "pw", "<STEPS>\r\n<STEP/>\r\n</STEPS>");
                s.Manager.RequestTaskStepsUpdateAsync(s.ID, t.ID, "wrong", "<STEPS/>");

                Assert.True(s.Log.WaitFor("ShowErrorMessage|" + TestSession.Text("TaskServiceOperationWindowTitleTaskSaveStep") + "|Invalid password"));
                // The access request carries only the ID, with no password.
                s.Manager.RequestTaskExportAsync(file, new ManagedObjectAccessRequestConstruct { ID = t.ID });
                Assert.Contains("\r\n<STEPS>\r\n<STEP/>\r\n</STEPS>\r\n", File.ReadAllText(file));
                File.Delete(file);
            }
        }

        [Fact]
        public void TaskIsExportedToAFile()
        {
            using (TestSession s = new TestSession())
            {
                // The name holds an ampersand and quotes, which the export writes as &amp; and
                // &quot; in the NAME attribute.
                ManagedTaskConstruct t = s.AddTask(s.ID, "Tom & \"Jerry\"");
                // The trigger is added with an empty TASKID; in the exported file it follows the
                // STEPS element and has TASKID set to the task's ID.
                s.Service.AddScheduleTrigger(t.ID, "<SCHEDULETRIGGER ID=\"{T1}\" TASKID=\"\" START=\"2026-12-15T10:00:00Z\" INTERVAL=\"01:00:00\" />");
                string file = Path.GetTempFileName();

                s.Manager.RequestTaskExportAsync(file, new ManagedObjectAccessRequestConstruct { ID = t.ID });
                // Exporting an unknown ID to the same file logs "Object not found" under the
                // export title, and the equality check below shows that the first export's content
                // is still there.
                s.Manager.RequestTaskExportAsync(file, new ManagedObjectAccessRequestConstruct { ID = "{no such task}" });

                Assert.Equal("<AMTASK NAME=\"Tom &amp; &quot;Jerry&quot;\" ID=\"" + t.ID + "\">\r\n<STEPS>\r\n</STEPS>\r\n<SCHEDULETRIGGER ID=\"{T1}\" TASKID=\"" + t.ID + "\" START=\"2026-12-15T10:00:00Z\" INTERVAL=\"01:00:00\" />\r\n</AMTASK>", File.ReadAllText(file));
                Assert.True(s.Log.Has("ShowErrorMessage|" + TestSession.Text("TaskServiceOperationWindowTitleTaskExport") + "|Object not found"));
                File.Delete(file);
            }
        }
    }
}
