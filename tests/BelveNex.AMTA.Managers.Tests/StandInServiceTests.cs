using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using BelveNex.Constructs.v10;
using BelveNex.Messages.WCF.AMTS;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    /// <summary>
    /// The stand-in service's import, copy and move, which the library sends only from methods that
    /// Mono cannot run (JOBS.md 29, 32 to 35): the requests go straight to the connection's proxy.
    /// </summary>
    public class StandInServiceTests
    {
        [Fact]
        public void ExportedTaskFileImportsBackByNameIDOrAsBareSteps()
        {
            using (TestSession s = new TestSession())
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                ManagedTaskConstruct t = s.AddTask(s.ID, "T", "pw");
                s.Manager.RequestTaskStepsUpdateAsync(s.ID, t.ID, "pw", "<STEPS>\r\n<STEP/>\r\n</STEPS>");
                s.List(s.ID);
                ExportTasksResponseMessage export = s.Connection.Proxy.ExportTasks(new ExportTasksRequestMessage { Token = s.Connection.Token, TaskIdentifiers = new ArrayList { new ManagedObjectAccessRequestConstruct { ID = t.ID } } });
                string file = ((TaskServiceOperationResultConstruct)export.PerTaskResults[0]).Text;

                Import(s, a.ID, file, null, request => request.GenerateUniqueIDs = true);
                Import(s, a.ID, file, null, request => { });
                Import(s, a.ID, file, null, request => request.GenerateUniqueNames = true);
                Import(s, a.ID, System.Convert.ToBase64String(Encoding.Unicode.GetBytes("<STEPS/>")), "Bare", request => { });
                Import(s, string.Empty, file, null, request => request.OverwriteExistingIDs = true);
                Import(s, string.Empty, file, null, request => { request.OverwriteExistingIDs = true; request.Passwords = new ArrayList { "pw" }; });

                Assert.Equal(new[] { "Bare", "T", "T (2)" }, s.List(a.ID));
                Assert.Equal(new[] { "T " + t.ID }, s.Manager.GetFolderTasks(s.ID, s.ID, false).Select(c => c.Name + " " + c.ID));
                Assert.Equal(new[] { "Task name already exists in target folder: T", "Invalid password: T" }, s.Log.Lines.Where(l => l.StartsWith("ShowErrorMessages|")).Select(l => l.Split('|')[2]));
                Assert.Contains("<STEP/>", s.Connection.Proxy.GetTaskSteps(new GetTaskStepsRequestMessage { Token = s.Connection.Token, TaskID = s.Manager.ListContent[1].ID }).AML);
            }
        }

        [Fact]
        public void PastedTasksAnswerNameClashesAndApplyTheirResolution()
        {
            using (TestSession s = new TestSession())
            {
                FolderConstruct a = s.AddFolder(s.ID, "A");
                FolderConstruct b = s.AddFolder(s.ID, "B");
                s.AddFolder(b.ID, "A");
                ManagedTaskConstruct t = s.AddTask(a.ID, "T");
                ManagedTaskConstruct u = s.AddTask(a.ID, "U");
                s.AddTask(b.ID, "T");

                CopyTasksResponseMessage copy = s.Connection.Proxy.CopyTasks(new CopyTasksRequestMessage { Token = s.Connection.Token, DestinationFolderID = b.ID, CutCopyObjects = Items(t.ID, PasteConflictState_t.NoConflict, u.ID, PasteConflictState_t.NoConflict, a.ID, PasteConflictState_t.NoConflict) });
                Assert.Equal(new[] { "T SoftConflict", "U NoConflict", "A SoftConflict" }, copy.CutCopyObjects.Cast<CutCopyPasteConstruct>().Select(i => i.Name + " " + i.ConflictState));
                Assert.Equal(TaskServiceOperationResult_t.TaskNameAlreadyExistsInTargetFolder, ((TaskServiceOperationResultConstruct)copy.PerTaskResults[0]).Result);
                s.Connection.Proxy.CopyTasks(new CopyTasksRequestMessage { Token = s.Connection.Token, DestinationFolderID = b.ID, CutCopyObjects = Items(t.ID, PasteConflictState_t.SoftConflictMakeUnique) });
                s.Connection.Proxy.MoveTasks(new MoveTasksRequestMessage { Token = s.Connection.Token, DestinationFolderID = b.ID, CutCopyObjects = Items(t.ID, PasteConflictState_t.SoftConflictOverwrite, u.ID, PasteConflictState_t.SoftConflictSkip) });
                s.Connection.Proxy.CopyTasks(new CopyTasksRequestMessage { Token = s.Connection.Token, DestinationFolderID = a.ID, CutCopyObjects = Items(u.ID, PasteConflictState_t.SoftConflictMakeUnique, u.ID, PasteConflictState_t.SoftConflictOverwrite) });

                Assert.Equal(new[] { "A", "T", "T (2)", "U" }, s.List(b.ID));
                Assert.Equal(t.ID, s.Manager.ListContent[1].ID);
                Assert.Equal(new[] { "U", "U (2)" }, s.List(a.ID));
            }
        }

        /// <summary>
        /// Imports one task file as CutCopyPasteController does, through the library's internal
        /// RequestTaskImportAsync, which reports failures with ShowErrorMessages.
        /// </summary>
        private static void Import(TestSession s, string folderID, string contents, string name, System.Action<ImportTasksRequestMessage> set)
        {
            ImportTasksRequestMessage request = new ImportTasksRequestMessage { Token = s.Connection.Token, FolderID = folderID, TaskContentsBase64Strings = new ArrayList { contents } };
            if (name != null)
                request.TaskNames = new ArrayList { name };
            set(request);
            typeof(OperationManager).GetMethod("RequestTaskImportAsync", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(ImportTasksRequestMessage) }, null).Invoke(s.Manager, new object[] { request });
        }

        private static ArrayList Items(params object[] idsAndStates)
        {
            ArrayList items = new ArrayList();
            for (int i = 0; i < idsAndStates.Length; i += 2)
                items.Add(new CutCopyPasteConstruct { ID = (string)idsAndStates[i], ConflictState = (PasteConflictState_t)idsAndStates[i + 1] });
            return items;
        }
    }
}
