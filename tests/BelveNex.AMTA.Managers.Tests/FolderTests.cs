/*
 * Runs the operation manager against a task service started for each TestSession and checks the
 * folder operations: creating, loading the tree, listing, recursive content, deleting, renaming,
 * properties, task lists and deploy paths. Requests go out asynchronously and the tests wait on
 * entries in the session's log, such as "TreeRefreshed|…|False", or on a condition through
 * TestHost.WaitFor. Several tests call s.Log.Clear before a request, so that the next wait cannot
 * be met by an earlier reply. The licensed flag decides whether tree requests are sent at all.
 */
using System.Collections.Generic;
using System.Linq;
using BelveNex.Constructs.v10;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class FolderTests
    {
        /// <summary>
        /// The parent ID reported for a computer's own node in the tree, and the ID that asks for
        /// the list of computers.
        /// </summary>
        private const string AllServers = "{99999999-9999-9999-9999-999999999999}";

        [Fact]
        public void FoldersAreCreatedSyncAndAsync()
        {
            // A licensed session, since folder-tree requests are made in this test.
            using (TestSession s = new TestSession(licensed: true))
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                // A folder added at the computer's ID comes back with the root parent ID, not with
                // the computer's ID.
                Assert.Equal(TestSession.RootParentID, a.ParentID);
                s.Manager.RequestFolderStructureAsync(s.ID);
                Assert.True(s.Log.WaitFor("TreeRefreshed|" + s.ID));

                s.Manager.RequestFolderCreationAsync(a.ID, "B");

                // The creation is followed by a tree reply whose second field is empty and whose
                // flag is False.
                Assert.True(s.Log.WaitFor("TreeRefreshed||False"));
                Assert.Contains(s.Manager.TreeContent[s.ID], f => f.Name == "B" && f.ParentID == a.ID);
            }
        }

        [Fact]
        public void FolderTreeLoadsForAllForOneComputerAndBelowOneRoot()
        {
            using (TestSession s = new TestSession(licensed: true))
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                FolderConstruct b = s.AddFolder(a.ID, "B");
                s.AddFolder(b.ID, "C");

                s.Manager.RequestFolderStructureAsync();
                Assert.True(s.Log.WaitFor("TreeRefreshed|" + s.ID + "|False"));
                Assert.Equal(new[] { "Local Tasks", "A", "B", "C" }, s.Manager.TreeContent[s.ID].Select(f => f.Name));
                // The computer's node "Local Tasks" hangs under AllServers, and A, created at the
                // root, is shown under the computer's ID.
                Assert.Equal(new[] { AllServers, s.ID, a.ID, b.ID }, s.Manager.TreeContent[s.ID].Select(f => f.ParentID));

                s.Manager.RequestFolderStructureAsync(s.ID);
                Assert.True(s.Log.WaitFor("TreeRefreshed||False"));
                // Clears the log so that the wait below sees only the reply to the request below
                // one root.
                s.Log.Clear();
                s.Manager.RequestFolderStructureAsync(s.ID, a.ID);
                Assert.True(s.Log.WaitFor("TreeRefreshed||False"));
                // Loading below A keeps the computer's node and leaves A itself out.
                Assert.Equal(new[] { "Local Tasks", "B", "C" }, s.Manager.TreeContent[s.ID].Select(f => f.Name));
            }
        }

        [Fact]
        public void UnlicensedConnectionSendsNoFolderStructureRequest()
        {
            // Not licensed: none of the three forms of the tree request may raise a tree event.
            using (TestSession s = new TestSession())
            {
                s.Manager.RequestFolderStructureAsync();
                s.Manager.RequestFolderStructureAsync(s.ID);
                s.Manager.RequestFolderStructureAsync(s.ID, string.Empty);
                // Replies come in the order of the requests, so after this list no tree reply can follow.
                s.List(s.ID);

                Assert.False(s.Log.Has("TreeRefreshed"));
                Assert.Empty(s.Manager.TreeContent);
            }
        }

        [Fact]
        public void FolderListShowsAFolderTheComputerAllServersOrNothing()
        {
            using (TestSession s = new TestSession())
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                s.AddFolder(a.ID, "B");
                s.AddTask(a.ID, "T");

                s.Manager.RequestFolderContentAsync(s.ID, a.ID, "selected");
                Assert.True(s.Log.WaitFor("ListRefreshed|selected|False"));
                // Folders come before tasks, and only A's direct children appear, not C-like
                // deeper items.
                Assert.Equal(new[] { "B", "T" }, s.Manager.ListContent.Select(c => c.Name));

                Assert.Equal(new[] { "A" }, s.List(s.ID));
                Assert.Equal(s.ID, s.Manager.ListContent[0].ParentID);

                // No wait follows, so this call must fill ListContent before it returns; the one
                // computer is listed by its ID, named 127.0.0.1.
                s.Manager.RequestFolderContentAsync(AllServers, AllServers, string.Empty);
                Assert.Equal(new[] { s.ID + " 127.0.0.1" }, s.Manager.ListContent.Select(c => c.ID + " " + c.Name));

                // Empty computer and folder IDs give an empty list.
                s.Manager.RequestFolderContentAsync(string.Empty, string.Empty, string.Empty);
                Assert.Empty(s.Manager.ListContent);
            }
        }

        [Fact]
        public void NamesBelowAFolderArriveAsPaths()
        {
            using (TestSession s = new TestSession(licensed: true))
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                FolderConstruct b = s.AddFolder(a.ID, "B");
                s.AddFolder(a.ID, "Empty");
                s.AddTask(b.ID, "T");
                List<TaskServiceObjectInformationBriefConstruct> names = null;
                s.Manager.RecursiveFolderContentRefreshed += (id, content) => names = content;
                // The reply is joined with the loaded tree.
                s.Manager.RequestFolderStructureAsync(s.ID);

                s.Manager.RequestRecursiveFolderContentAsync(a.ID, true, true);

                Assert.True(TestHost.WaitFor(() => names != null));
                // Entries are paths relative to A, so B, which holds T, shows only inside "\B\T",
                // while the empty folder "\Empty" is listed on its own.
                Assert.Equal(new[] { "Task \\B\\T", "Folder \\Empty" }, names.Where(n => n.AutomationObjectType != ConstructType.ManagedFolder).Select(n => n.AutomationObjectType + " " + n.Name));
                // The folder entries are the loaded tree from the computer's node down.
                Assert.Equal(new[] { "Local Tasks", "A", "B", "Empty" }, names.Where(n => n.AutomationObjectType == ConstructType.ManagedFolder).Select(n => n.Name));
            }
        }

        [Fact]
        public void FoldersAreDeletedWithOrWithoutTheirTasks()
        {
            using (TestSession s = new TestSession())
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                s.AddTask(s.AddFolder(a.ID, "Sub").ID, "T");
                FolderConstruct empty = s.AddFolder(s.ID, "Empty");
                s.AddFolder(empty.ID, "Sub");

                // With false, Empty, holding only a folder, is removed, while A fails because its
                // subfolder holds task T.
                s.Manager.RequestFoldersRemovalAsync(s.ID, TestSession.Access(a.ID, string.Empty, empty.ID, string.Empty), false);
                Assert.True(s.Log.WaitFor("ShowErrorMessages|" + TestSession.Text("TaskServiceOperationWindowTitleFolderDelete") + "|Operation failed: A"));
                // Properties are the count of all folders below, the count of all tasks below and
                // the path: here A and Sub remain, T is the one task and the root's path is "\".
                Assert.Equal(new[] { "2", "1", "\\" }, s.Manager.GetFolderProperties(s.ID, string.Empty));

                // With true, A goes with its subfolder and task, so both counts reach zero.
                s.Manager.RequestFoldersRemovalAsync(s.ID, TestSession.Access(a.ID, string.Empty), true);
                Assert.True(TestHost.WaitFor(() => s.Manager.GetFolderProperties(s.ID, string.Empty)[0] == "0"));
                Assert.Equal("0", s.Manager.GetFolderProperties(s.ID, string.Empty)[1]);
            }
        }

        [Fact]
        public void TasksAndFoldersAreRenamedAndANameInUseAsksAgain()
        {
            using (TestSession s = new TestSession())
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                FolderConstruct b = s.AddFolder(s.ID, "B");
                ManagedTaskConstruct t = s.AddTask(s.ID, "T");
                s.AddTask(s.ID, "U");
                s.List(s.ID);

                // A rename from the list returns true at once and replies with a False flag once
                // done.
                Assert.True(s.Manager.RenameConstructAsync(s.ID, ConstructType.Task, t.ID, "T2", true, string.Empty));
                Assert.True(s.Log.WaitFor("ListRefreshed|" + t.ID + "|False"));
                Assert.Contains(s.Manager.ListContent, c => c.Name == "T2");
                s.Manager.RenameConstructAsync(s.ID, ConstructType.Task, t.ID, "U", true, string.Empty);
                // Renaming to U, a name already used, replies with a True flag and shows the
                // task's name-in-use message.
                Assert.True(s.Log.WaitFor("ListRefreshed|" + t.ID + "|True"));
                Assert.True(s.Log.Has("ShowErrorMessage|" + TestSession.Text("TaskServiceOperationWindowTitleTaskModify") + "|" + TestSession.Text("TaskServiceOperationResultNameExistsTask")));

                s.Manager.RenameConstructAsync(s.ID, ConstructType.Folder, a.ID, "A2", false, string.Empty);
                // Sent right after the rename to A2 without waiting; the clash with B is answered
                // on the tree, while A keeps A2.
                s.Manager.RenameConstructAsync(s.ID, ConstructType.Folder, a.ID, "B", false, string.Empty);
                Assert.True(s.Log.WaitFor("TreeRefreshed||True"));
                s.Manager.RenameConstructAsync(s.ID, ConstructType.Folder, a.ID, "B", true, string.Empty);
                Assert.True(s.Log.WaitFor("ListRefreshed|" + a.ID + "|True"));
                Assert.True(s.Log.Has("ShowErrorMessage|" + TestSession.Text("TaskServiceOperationWindowTitleFolderModify") + "|" + TestSession.Text("TaskServiceOperationResultNameExistsFolder")));
                Assert.Equal("\\A2", s.Manager.GetFolderProperties(s.ID, a.ID)[2]);

                // A successful list rename, then a tree rename that clashes, goes back to the tree.
                s.Manager.RenameConstructAsync(s.ID, ConstructType.Folder, a.ID, "A3", true, string.Empty);
                Assert.True(TestHost.WaitFor(() => s.Manager.GetFolderProperties(s.ID, a.ID)[2] == "\\A3"));
                // Clears the log so the wait below cannot match the earlier tree clash.
                s.Log.Clear();
                s.Manager.RenameConstructAsync(s.ID, ConstructType.Folder, b.ID, "A3", false, string.Empty);
                Assert.True(s.Log.WaitFor("TreeRefreshed||True"));
            }
        }

        [Fact]
        public void FolderPropertiesAndTasksCountBelowAFolder()
        {
            using (TestSession s = new TestSession())
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                FolderConstruct b = s.AddFolder(a.ID, "B");
                s.AddTask(a.ID, "T1");
                s.AddTask(b.ID, "T2");
                s.AddTask(s.ID, "R");

                // A holds one folder and two tasks below it: T1 directly and T2 in B.
                Assert.Equal(new[] { "1", "2", "\\A" }, s.Manager.GetFolderProperties(s.ID, a.ID));
                Assert.Equal("\\A\\B", s.Manager.GetFolderProperties(s.ID, b.ID)[2]);
                // With false only tasks directly in A are returned; with true, tasks in its
                // subfolders too.
                Assert.Equal(new[] { "T1" }, s.Manager.GetFolderTasks(s.ID, a.ID, false).Select(t => t.Name));
                Assert.Equal(new[] { "T1", "T2" }, s.Manager.GetFolderTasks(s.ID, a.ID, true).Select(t => t.Name));
                // From the computer's ID every task is returned with its own parent, and R, at the
                // root, reports the computer's ID.
                Assert.Equal(new[] { "R " + s.ID, "T1 " + a.ID, "T2 " + b.ID }, s.Manager.GetFolderTasks(s.ID, s.ID, true).Select(t => t.Name + " " + t.ParentID));
            }
        }

        [Fact]
        public void DeployFolderPathIsFoundOrCreated()
        {
            using (TestSession s = new TestSession())
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");

                // The list runs from the leaf up, so { "C", "B", "A" } gives \A\B\C, reusing the
                // existing A and creating B and C below it.
                string c = s.Manager.PrepareFolderStructureForDeploy(s.ID, new List<string> { "C", "B", "A" });

                Assert.Equal("\\A\\B\\C", s.Manager.GetFolderProperties(s.ID, c)[2]);
                Assert.Equal("2", s.Manager.GetFolderProperties(s.ID, a.ID)[0]);
                // A second call finds the same path and returns the same ID without creating new
                // folders, as A's count of two shows.
                Assert.Equal(c, s.Manager.PrepareFolderStructureForDeploy(s.ID, new List<string> { "C", "B", "A" }));
            }
        }
    }
}
