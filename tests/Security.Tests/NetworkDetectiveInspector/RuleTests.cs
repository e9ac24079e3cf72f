/*
 * Checks the task manager's hand-out order and its memory of requested ids, and that Reset on a
 * command clears every field set on it. TaskManager state is static, so before each test the
 * constructor points the application path at a temp folder and empties the task list and id memory
 * under the tasks lock. The TaskManager collection keeps these tests from running at once.
 */
using System;
using System.IO;
using global::NetworkDetectiveInspector;
using global::NetworkDetectiveInspector.Threads.CommandRunner;
using global::NetworkDetectiveInspector.Threads.Tasks;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	[Collection("TaskManager")]
	public class TaskManagerTests
	{
		public TaskManagerTests()
		{
			Program.applicationPath = Path.Combine(Path.GetTempPath(), "nda-tm");
			Directory.CreateDirectory(Program.applicationPath);
			TaskManager.WriteLog();
			lock (TaskManager.tasks)
			{
				TaskManager.tasks.Clear();
				TaskManager.requestedTaskIds.Clear();
			}
		}

		[Fact]
		public void TasksAreHandedOutLowestIdFirstAndCollectionsByName()
		{
			// Tasks are added out of order, and the cmd tasks still come out by lowest id (3, 4,
			// then 9), while the ndcscan task answers the request for a collection.
			TaskManager.AddTask(new Task() { id = 9, name = "cmd" });
			TaskManager.AddTask(new Task() { id = 3, name = "cmd" });
			TaskManager.AddTask(new Task() { id = 5, name = "ndcscan", forPrescan = true });
			TaskManager.AddTask(new Task() { id = 4, name = "cmd" });
			Task collection = TaskManager.GetNextTask("collection", "t");
			Assert.Equal(5, collection.id);
			Assert.True(collection.forPrescan);
			Assert.Equal(3, TaskManager.GetNextTask("cmd", "t").id);
			Assert.Equal(4, TaskManager.GetNextTask("cmd", "t").id);
			Assert.Equal(9, TaskManager.GetNextTask("cmd", "t").id);
			Assert.Null(TaskManager.GetNextTask("cmd", "t"));
			// An id that has been handed out stays remembered as requested.
			Assert.True(TaskManager.WasAlreadyRequested(3));
		}

		[Fact]
		public void TheIdMemoryForgetsTheOldestIdsAndKeepsTheRecentOnes()
		{
			// After ids 1001 to 1500 are added, 1100 and older are forgotten and 1101 onward are
			// still known, so the cut falls between 1100 and 1101.
			for (int i = 1; i <= 500; i++)
				TaskManager.AddTask(new Task() { id = 1000 + i, name = "cmd" });
			Assert.True(TaskManager.WasAlreadyRequested(1450));
			Assert.True(TaskManager.WasAlreadyRequested(1101));
			Assert.False(TaskManager.WasAlreadyRequested(1100));
			Assert.False(TaskManager.WasAlreadyRequested(1001));
		}
	}

	public class CmdTests
	{
		[Fact]
		public void ResetLeavesNothingOfTheLastCommand()
		{
			var cmd = new Cmd() { id = 7, opcode = "bogus", result = "r", skipSendingResults = true };
			cmd.parameters.Add("flags", "-x");
			cmd.siteParameters.Add("sitename", "s");
			cmd.errorList.Add("Unknown opcode: bogus");
			// Reset puts id back to -1 and empties the strings, the collections and the flag.
			cmd.Reset();
			Assert.Equal(-1, cmd.id);
			Assert.Equal("", cmd.opcode + cmd.result);
			Assert.Empty(cmd.parameters);
			Assert.Empty(cmd.siteParameters);
			Assert.Empty(cmd.errorList);
			Assert.False(cmd.skipSendingResults);
		}
	}
}
