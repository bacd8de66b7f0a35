/*
 * xUnit tests that drive UpdateMain through research, update, abort, rollback, resume and
 * self-update. Each test works inside its own UpdateWorld, and the tests check three things: the
 * EngineNotify events, the installed files' contents and the stored settings. The helpers record
 * events, find a product by name across all categories, hook the Apply step's progress, and build
 * an engine that has already researched a normal update. Within a test the steps build on the
 * settings and files left by the steps before them, so reordering the steps changes the expected
 * results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroRio.Control;
using Xunit;

namespace VelroRio.Tests
{
	public class EngineTests
	{
		/// <summary>
		/// Subscribe before the call to be observed. The list keeps every event in order for the
		/// engine's lifetime, so tests call Clear between phases.
		/// </summary>
		private static List<UpdateControlEventArgs> Listen(UpdateMain engine)
		{
			List<UpdateControlEventArgs> events = new List<UpdateControlEventArgs>();
			// Handlers run in subscription order, so a handler added after Listen sees each event
			// after it is recorded.
			engine.EngineNotify += (sender, e) => events.Add(e);
			return events;
		}

		private static UpdateItem Product(UpdateMain engine, string name)
		{
			// Flattens categories into their products. Single fails the test if the name is absent
			// or appears in two categories.
			return engine.GetUpdateList().Cast<UpdateItem>().SelectMany(c => c.GetProductList().Cast<UpdateItem>()).Single(p => p.GetName() == name);
		}

		/// <summary>Calls the action with each progress value of the Apply step.</summary>
		private static void OnApplyProgress(UpdateMain engine, Action<double> action)
		{
			// Each Message event sets this, so a Progress event counts only while the latest step
			// is Apply. For example, the event stream Download, 0.5, 1.0, Apply, 0.5, 1.0,
			// Finalize, 1.0 passes only the 0.5 and 1.0 that follow Apply to the action. The cast
			// assumes every Message event carries a DoUpdateStep.
			bool applying = false;
			engine.EngineNotify += (sender, e) =>
			{
				if (e.State == UpdateControlEventArgs.States.Message)
					applying = (DoUpdateStep)e.Value == DoUpdateStep.Apply;
				else if (applying && e.State == UpdateControlEventArgs.States.Progress)
					action((double)e.Value);
			};
		}

		/// <summary>An engine whose Research has found the update of UpdateWorld.MakeUpdate.</summary>
		private static UpdateMain Researched(UpdateWorld world)
		{
			// With "2.0", Research reports States.Research. With "2.1",
			// SelfUpdate_PutsTheNewUpdaterInPlace gets DoSelfUpdate instead.
			world.MakeUpdate("2.0");
			UpdateMain engine = new UpdateMain();
			engine.Research();
			// Checked here so that a later failure points at the update step itself, not at the
			// preparation.
			Assert.Equal(UpdateServerResult.None, engine.IsPrepareDoUpdate());
			return engine;
		}

		[Fact]
		public void IsOccurUpdate_TellsDueDelayAndNoServer()
		{
			using (UpdateWorld world = new UpdateWorld())
			{
				UpdateMain engine = new UpdateMain();
				// With the fixture as built, no update is due, so the result is 0.
				Assert.Equal(0, engine.IsOccurUpdate());

				UpdateWorld.SetSetting("Version", "9.2");
				Assert.True(engine.IsOccurUpdate() < 0);

				// The line's last field, 45, is the delay that IsOccurUpdate returns.
				world.SetData("Writer 9 2 " + world.ManifestUri + " KEY0001 45");
				Assert.Equal(45, engine.IsOccurUpdate());

				// A port from FreePort makes the connection fail, which Research_TellsEachFailure
				// reports as ErrorConnectNetwork. Here it gives a negative result.
				UpdateWorld.SetSetting("Port", UpdateWorld.FreePort());
				Assert.True(engine.IsOccurUpdate() < 0);
			}
		}

		[Fact]
		public void Research_ListsTheProductsWhoseVersionDiffers()
		{
			using (UpdateWorld world = new UpdateWorld())
			{
				world.MakeUpdate("2.0");
				UpdateMain engine = new UpdateMain();
				List<UpdateControlEventArgs> events = Listen(engine);
				engine.Research();

				Assert.Equal(UpdateControlEventArgs.States.Research, events.Single().State);
				Assert.Equal(UpdateServerResult.None, events.Single().Result);
				ArrayList categories = engine.GetUpdateList();
				// Categories keep the manifest's order: Office, then Tools.
				Assert.Equal(new[] { "Office", "Tools" }, categories.Cast<UpdateItem>().Select(c => c.GetName()));
				UpdateItem office = (UpdateItem)categories[0];
				Assert.Equal(new Uri("http://localhost/office.html"), office.GetUpdateInfoUri());
				Assert.Equal(new[] { "Writer 9.1 9.2", "Sheet 9.1 9.2" },
					office.GetProductList().Cast<UpdateItem>().Select(p => p.GetName() + " " + p.GetOldVersion() + " " + p.GetNewVersion()));
				// Paint has no installed version yet, which is why SelectUpdateItem shows an empty
				// string for a null old version.
				Assert.Null(Product(engine, "Paint").GetOldVersion());

				UpdateWorld.SetSetting("Version", "9.2");
				events.Clear();
				engine.Research();
				Assert.Equal(UpdateControlEventArgs.States.Research, events.Single().State);
				// An up-to-date version is still reported as a Research event, with the NoUpdate
				// result, not as an Error.
				Assert.Equal(UpdateServerResult.NoUpdate, events.Single().Result);
			}
		}

		[Fact]
		public void Research_TellsEachFailure()
		{
			using (UpdateWorld world = new UpdateWorld())
			{
				UpdateMain engine = new UpdateMain();
				List<UpdateControlEventArgs> events = Listen(engine);
				// Clears the events, then requires exactly one notification and returns its state
				// and result, such as "Error ErrorConnectNetwork".
				Func<string> research = () =>
				{
					events.Clear();
					engine.Research();
					return events.Single().State + " " + events.Single().Result;
				};

				Assert.Equal("Error ErrorCannotDownloadMainFile", research());

				File.WriteAllText(Path.Combine(world.Remote, "manifest.xml"), "<Update><Category/></Update>");
				Assert.Equal("Error Failure_GetManifest_InvalidManifest", research());

				world.SetData("Writer 9 2 " + world.ManifestUri + " KEY0001 45");
				// The delay is reported as a Research event, even though manifest.xml is still the
				// invalid one written above.
				Assert.Equal("Research DelayUpdate", research());

				UpdateWorld.SetSetting("Product", "Unknown");
				// A product the server does not know becomes ErrorServerProcess.
				Assert.Equal("Error ErrorServerProcess", research());

				UpdateWorld.SetSetting("Port", UpdateWorld.FreePort());
				Assert.Equal("Error ErrorConnectNetwork", research());
			}
		}

		[Fact]
		public void RunUpdate_AppliesThePickedFilesAndFinalizes()
		{
			using (UpdateWorld world = new UpdateWorld())
			{
				UpdateMain engine = Researched(world);
				// Excluding Sheet leaves two picked files, Writer and Paint, so Download and Apply
				// each report 0.5 and then 1.0.
				Product(engine, "Sheet").Except = true;
				List<UpdateControlEventArgs> events = Listen(engine);
				engine.RunUpdate();

				Assert.Equal("new Writer", world.Installed("Writer.exe"));
				Assert.Equal("new Paint", world.Installed("Paint.exe"));
				Assert.Equal("old Sheet", world.Installed("Sheet.exe"));
				Assert.Equal("9.2", UpdateWorld.GetSetting("Version"));
				Assert.Equal("End", UpdateWorld.GetSetting("EndState"));
				// A finished update removes its work folder.
				Assert.False(Directory.Exists(Path.Combine(world.Install, "VelroRioUpdate")));

				Assert.Equal(new object[] { DoUpdateStep.Download, DoUpdateStep.Apply, DoUpdateStep.Finalize },
					events.Where(e => e.State == UpdateControlEventArgs.States.Message).Select(e => e.Value));
				Assert.Equal(new object[] { 0.5, 1.0, 0.5, 1.0, 1.0 },
					events.Where(e => e.State == UpdateControlEventArgs.States.Progress).Select(e => e.Value));
				// A successful run also ends with a RolledBack event.
				Assert.Equal(UpdateControlEventArgs.States.RolledBack, events.Last().State);

				ArrayList installed = engine.GetInstallList();
				// The install list keeps Draw, which the update does not touch, and Sheet at 9.1,
				// and it adds Paint at 9.2.
				Assert.Equal(new[] { "Writer 9.2", "Sheet 9.1", "Draw 9.0", "Paint 9.2" },
					installed.Cast<InstallItem>().SelectMany(c => c.GetProductList().Cast<Product>()).Select(p => p.GetName() + " " + p.GetVersion()));
			}
		}

	
		[Fact]
		public void AbortDuringRunUpdate_ThenDoRollback_PutsTheOldFilesBack()
		{
			using (UpdateWorld world = new UpdateWorld())
			{
				UpdateMain engine = Researched(world);
				List<UpdateControlEventArgs> events = Listen(engine);
				OnApplyProgress(engine, progress =>
				{
					// The abort comes after Apply reaches 1.0, so every picked file has already
					// been replaced.
					if (progress == 1.0)
					{
						engine.HoldUpdate();
						engine.Abort();
					}
				});
				engine.RunUpdate();

				UpdateControlEventArgs last = events.Last();
				// An abort ends with Completed and UserEvent set, and the run never reaches
				// Finalize.
				Assert.Equal(UpdateControlEventArgs.States.Completed, last.State);
				Assert.True(last.UserEvent);
				Assert.DoesNotContain(events, e => Equals(e.Value, DoUpdateStep.Finalize));
				Assert.Equal("new Writer", world.Installed("Writer.exe"));
				Assert.Equal("Cancel", UpdateWorld.GetSetting("EndState"));

				events.Clear();
				// Rollback restores the old files, removes Paint, which was not installed before,
				// and returns Version to 9.1. Afterwards no resumable update is left.
				engine.DoRollback();
				Assert.Equal(UpdateControlEventArgs.States.RolledBack, events.Single().State);
				Assert.Equal("old Writer", world.Installed("Writer.exe"));
				Assert.Equal("old Sheet", world.Installed("Sheet.exe"));
				Assert.Null(world.Installed("Paint.exe"));
				Assert.Equal("9.1", UpdateWorld.GetSetting("Version"));
				Assert.Equal(UpdateServerResult.Manifest_Not_Found, engine.IsResumeDoUpdate());
			}
		}

		[Fact]
		public void InterruptedUpdate_IsFoundForResume_AndClearDropsIt()
		{
			using (UpdateWorld world = new UpdateWorld())
			{
				UpdateMain engine = Researched(world);
				Product(engine, "Sheet").Except = true;
				// This handler aborts at the first Apply progress. By then Writer has already been
				// replaced.
				OnApplyProgress(engine, progress => engine.Abort());
				engine.RunUpdate();
				Assert.Equal("new Writer", world.Installed("Writer.exe"));

				UpdateMain restarted = new UpdateMain();
				// A fresh engine finds the interrupted update and restores each product's Except
				// choice, so the user's picks survive the restart.
				Assert.Equal(UpdateServerResult.Success_Complete, restarted.IsResumeDoUpdate());
				Assert.True(Product(restarted, "Sheet").Except);
				Assert.False(Product(restarted, "Writer").Except);
				Assert.Equal(UpdateServerResult.None, restarted.IsPrepareDoUpdate());

				// Clear undoes the applied files and drops the pending update, leaving EndState at
				// Cancel.
				restarted.Clear();
				Assert.Equal(UpdateServerResult.Manifest_Not_Found, restarted.IsResumeDoUpdate());
				Assert.Equal("old Writer", world.Installed("Writer.exe"));
				Assert.Null(world.Installed("Paint.exe"));
				Assert.Equal("Cancel", UpdateWorld.GetSetting("EndState"));

				string work = Path.Combine(world.Install, "VelroRioUpdate");
				Directory.CreateDirectory(work);
				// A truncated Pending.xml in the work folder is reported as an invalid manifest,
				// not as a missing one.
				File.WriteAllText(Path.Combine(work, "Pending.xml"), "<Update version=\"9.2\"><Category>");
				Assert.Equal(UpdateServerResult.Failure_GetManifest_InvalidManifest, restarted.IsResumeDoUpdate());
			}
		}

		[Fact]
		public void RunUpdate_Failures_TellTheirResultAndRestore()
		{
			using (UpdateWorld world = new UpdateWorld())
			{
				UpdateMain engine = Researched(world);
				List<UpdateControlEventArgs> events = Listen(engine);

				File.Delete(Path.Combine(world.Remote, "Paint.exe"));
				// A file missing on the remote side fails the download before anything is applied,
				// so Writer stays old.
				engine.RunUpdate();
				Assert.Equal(UpdateControlEventArgs.States.Error, events.Last().State);
				Assert.Equal(UpdateServerResult.ErrorCannotDownloadFile, events.Last().Result);
				Assert.Equal("old Writer", world.Installed("Writer.exe"));

				// The downloaded Paint.exe, applied last, goes missing before it is copied.
				File.WriteAllText(Path.Combine(world.Remote, "Paint.exe"), "new Paint");
				// Deleting the downloaded Paint.exe as Apply begins makes its copy fail. Paint is
				// applied last, after the other files.
				engine.EngineNotify += (sender, e) =>
				{
					if (Equals(e.Value, DoUpdateStep.Apply))
						File.Delete(Path.Combine(world.Install, "VelroRioUpdate", "Download", "Paint.exe"));
				};
				events.Clear();
				engine.RunUpdate();
				Assert.Equal(UpdateControlEventArgs.States.Error, events.Last().State);
				Assert.Equal(UpdateServerResult.ErrorApplyCopy, events.Last().Result);
				// After ErrorApplyCopy, files already applied are put back, and EndState stays at
				// Proc.
				Assert.Equal("old Writer", world.Installed("Writer.exe"));
				Assert.Equal("old Sheet", world.Installed("Sheet.exe"));
				Assert.Equal("Proc", UpdateWorld.GetSetting("EndState"));
			}
		}

		[Fact]
		public void SelfUpdate_PutsTheNewUpdaterInPlace()
		{
			// The updater file sits beside the test binaries, outside the UpdateWorld, so the
			// finally block deletes it and its .old copy.
			string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelroRio90.exe");
			using (UpdateWorld world = new UpdateWorld())
			{
				try
				{
					world.MakeUpdate("2.1");
					File.WriteAllText(updater, "old updater");
					UpdateMain engine = new UpdateMain();
					List<UpdateControlEventArgs> events = Listen(engine);
					engine.Research();
					Assert.Equal(UpdateControlEventArgs.States.DoSelfUpdate, events.Single().State);

					// The old updater is kept as .old, and UpdaterVersion takes the update's 2.1.
					engine.SelfUpdate(true);
					Assert.Equal("new updater", File.ReadAllText(updater));
					Assert.Equal("old updater", File.ReadAllText(updater + ".old"));
					Assert.Equal("2.1", UpdateWorld.GetSetting("UpdaterVersion"));

					UpdateWorld.SetSetting("UpdaterVersion", "2.0");
					// With the installed list equal to the remote manifest, only the updater
					// differs, so Research reports OnlySelfUpdate.
					File.WriteAllText(Path.Combine(world.Install, "InstalledList.xml"), File.ReadAllText(Path.Combine(world.Remote, "manifest.xml")));
					events.Clear();
					engine.Research();
					Assert.Equal(UpdateControlEventArgs.States.OnlySelfUpdate, events.Single().State);

					UpdateWorld.SetSetting("Path", Path.Combine(world.Root, "missing"));
					// A product path that does not exist makes IsPrepareDoUpdate fail with
					// ErrorProductLocalPath.
					Assert.Equal(UpdateServerResult.ErrorProductLocalPath, engine.IsPrepareDoUpdate());
				}
				finally
				{
					File.Delete(updater);
					File.Delete(updater + ".old");
				}
			}
		}
	}
}
