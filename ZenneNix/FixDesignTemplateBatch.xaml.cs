/*
 * Runs a three-stage batch over the design templates of the given Syncpoints on a background task:
 * it walks their content into BackupFolder, rewrites templates from there into a fresh temporary
 * folder, then uploads the rewritten ones. Loaded starts the run, so Syncpoints and BackupFolder
 * must be set before the window is shown. Each stage runs only if the previous one succeeded, and
 * a false result or an exception shows an error message and closes the window. View-model updates
 * go through UIDispatch, which also refreshes the elapsed-time display on every call.
 */
using SYMETROCustomControls.model;
using SYNCNELClientCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZenneNix.Helper;
using ZenneNix.Model;
using Ionic.Zip;

namespace ZenneNix
{
	/// <summary>
	/// Interaction logic for FixDesignTemplateBatch.xaml
	/// </summary>
	public partial class FixDesignTemplateBatch : Window
	{
		/// <summary>
		/// Bound as DataContext; the worker task changes it through UIDispatch so that bindings
		/// update on the UI thread.
		/// </summary>
		private FixInfoVM vm = new FixInfoVM();
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		public Syncpoint[] Syncpoints { get; set; }
		public String BackupFolder { get; set; }

		/// <summary>
		/// Set when Optimize begins; UIDispatch measures the elapsed-time display from it.
		/// </summary>
		DateTime startTime;
		public FixDesignTemplateBatch()
		{
			Loaded += FixDesignTemplateBatch_Loaded;
			vm.MainProgressMaximum = 3;
			DataContext = vm;
			InitializeComponent();
		}

		/// <summary>
		/// Resets progress to three main steps and starts the batch. BackupFolder is where stage 1
		/// writes and stage 2 reads, and a new temporary folder receives the rewritten templates.
		/// </summary>
		private void FixDesignTemplateBatch_Loaded(object sender, RoutedEventArgs e)
		{
			// A null Syncpoints throws here, before any work starts.
			vm.TotalFolderCount = Syncpoints.Sum(sp => sp.content_folder_count);
			vm.SubProgressMaximum = 1;
			vm.SubProgressValue = 0;
			vm.MainProgressMaximum = 3;
			vm.MainProgressValue = 0;
			String backupPath = BackupFolder;
			String fixedPath = FileUtil.GetTemporaryFolder();
			Optimize(backupPath, fixedPath);
		}

		void Optimize(String backupPath, String fixedPath)
		{
			startTime = DateTime.Now;
			vm.SubProgressValue = 0;
			vm.MainProgressValue = 0;
			vm.UploadedDesigntemplateCount = 0;
			// The pipeline runs off the UI thread, so Optimize returns at once and progress is
			// posted back while it runs.
			Task.Factory.StartNew(() =>
			{
				// Set by any stage failure and checked after each stage, so no later stage runs
				// once an earlier one has shown its error and closed the window.
				bool error = false;
				UIDispatch(() =>
				{
					vm.MainMessage = ResourceService.Current.GetString("String2195");
					vm.MainProgressValue = 0;
				});

				try
				{
					// Stage 1 walks each syncpoint's content tree into backupPath; a false result
					// ends the batch.
					if (!AnalyzeContentTree(Syncpoints, backupPath))
					{
						UIDispatch(() =>
						{
							MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2172") + ResourceService.Current.GetString("String2142"));
							Close();
						});
						error = true;
						return;
					}
				}
				catch (Exception e)
				{
					error = true;
					UIDispatch(() =>
					{
						logger.Debug(e.ToString);
						MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2172") + ResourceService.Current.GetString("String2142"));
						Close();
					});
				}
				if (error)
				{
					return;
				}
				// MainProgressValue counts finished stages: 1 after stage 1, and 2 after stage 2.
				UIDispatch(() =>
				{
					vm.MainMessage = ResourceService.Current.GetString("String2174");
					vm.SubProgressValue = 0;
					vm.MainProgressValue++;
				});

				try
				{
					// Per-file problems inside are logged and skipped. Only exceptions thrown out
					// of it, such as a file name whose tokens aren't numbers, abort the batch
					// here.
					FixDesignTemplate(backupPath, fixedPath);
				}
				catch (Exception e)
				{
					error = true;
					UIDispatch(() =>
					{
						logger.Debug(e.ToString);
						MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2146") + ResourceService.Current.GetString("String2142"));
						Close();
					});
				}
				if (error)
				{
					return;
				}
				UIDispatch(() =>
				{
					vm.MainMessage = ResourceService.Current.GetString("String2191");
					vm.SubProgressValue = 0;
					vm.MainProgressValue++;
				});

				try
				{
					// Stage 3 uploads the zips that stage 2 wrote into fixedPath.
					if (!UploadFixedDesignTemplates(fixedPath))
					{
						error = true;
						UIDispatch(() =>
						{
							MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2173") + ResourceService.Current.GetString("String2142"));
							Close();
						});
					}
				}
				catch (Exception e)
				{
					error = true;
					UIDispatch(() =>
					{
						logger.Debug(e.ToString);
						MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2173") + ResourceService.Current.GetString("String2142"));
						Close();
					});
				}
				if (error)
				{
					return;
				}

				UIDispatch(() =>
				{
					// On success both bars are set to 1 of 1, so they show full before the
					// completion message and close.
					vm.MainMessage = ResourceService.Current.GetString("String2184");
					vm.SubMessage = "";
					vm.SubProgressValue = 1;
					vm.SubProgressMaximum = 1;
					vm.MainProgressValue = 1;
					vm.MainProgressMaximum = 1;
					MessageBox.Show(ResourceService.Current.GetString("String2184"));
					Close();
				});
			});
		}

		/// <summary>
		/// Returns true only when every listed file's content was found and its upload succeeded.
		/// Each file name must start with "syncpointId_contentId", e.g. "12_345.zip" gives
		/// syncpoint 12 and content 345. Convert.ToInt64 throws on a non-numeric token, and that
		/// exception reaches Optimize's catch.
		/// </summary>
		private bool UploadFixedDesignTemplates(String fixedPath)
		{
			logger.Debug("Start upload");
			RestApi restApi = RestApi.Instance;
			List<String> files = SYNCNELDesignTemplateUtil.GetTargetBackupList(fixedPath, Syncpoints);
			UIDispatch(() =>
			{
				vm.SubProgressMaximum = files.Count;
			});
			foreach (var file in files)
			{
				String[] tokens = Path.GetFileNameWithoutExtension(file).Split('_');
				Int64 syncpointId = Convert.ToInt64(tokens[0]);
				Int64 contentId = Convert.ToInt64(tokens[1]);

				var content = restApi.GetSyncpointContents(syncpointId, contentId);

				// A missing content lookup fails the upload stage like a failed upload.
				if (content is null)
				{
					logger.Debug("Network error caused");
					logger.Debug("Upload failed");
					return false;
				}
				else
				{
					logger.Debug("Upload [" + file + "] to  [" + content.content_path + "]");
				}

				// Progress and the uploaded count advance before the upload runs, so after a
				// failed upload the count includes that file.
				UIDispatch(() =>
				{
					vm.SubProgressValue++;
					vm.SubMessage = content.content_path;
					vm.UploadedDesigntemplateCount++;
				});

				// The first failed lookup or upload stops the whole loop and returns false; later
				// files are not tried.
				if (!restApi.UploadFile(syncpointId, contentId, file))
				{
					logger.Debug("Upload failed");
					return false;
				}
				logger.Debug("Upload success");
			}
			logger.Debug("End upload");

			return true;
		}

		/// <summary>
		/// Makes two synchronous Dispatcher.Invoke calls, each blocking the worker until the UI
		/// thread has run it: first the elapsed-time refresh, then the given action.
		/// </summary>
		void UIDispatch(System.Action method)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				// elappsed time
				var elappsed = DateTime.Now - startTime;
				// Formats the elapsed time as hh:mm:ss, e.g. 1 h 2 min 3 s gives "01:02:03". Hours
				// is only the hour component, so 25 hours shows "01".
				vm.ElappseTime = elappsed.Hours.ToString("00") + ":" + elappsed.Minutes.ToString("00") + ":" + elappsed.Seconds.ToString("00");
			});

			Application.Current.Dispatcher.Invoke(method);
		}

		/// <summary>
		/// Extracts each listed zip in tempFolder to its own temporary folder. A rewritten zip goes
		/// to destFolder only when the model was changed. Two changes are made: when
		/// LoadDocumentSilent returns true, the landscape background is replaced by a bundled
		/// image, and a portrait layout with no usable image is removed.
		/// </summary>
		void FixDesignTemplate(String tempFolder, String destFolder)
		{
			logger.Debug("Start optimize");
			RestApi restApi = RestApi.Instance;
			List<String> files = SYNCNELDesignTemplateUtil.GetTargetBackupList(tempFolder, Syncpoints);
			UIDispatch(() =>
			{
				vm.SubProgressMaximum = files.Count;
				vm.SubProgressValue = 0;
			});
			foreach (var file in files)
			{
				logger.Debug("Optimizing : " + file);
				bool modified = false;

				UIDispatch(() =>
				{
					// The file is counted before its work, so skipped files still advance the bar.
					vm.SubProgressValue++;
				});
				String basename = Path.GetFileNameWithoutExtension(file);

				String extractedFolder = FileUtil.GetTemporaryFolder();
				ZipUtil.Unzip(file, extractedFolder);

				// A template without devices\ipad\landscape.yaml is counted as failed, and its
				// extraction folder is cleared before moving on.
				if (!ValidateTemplate(extractedFolder))
				{
					UIDispatch(() =>
					{
						vm.FailedDesigntemplateCount++;
					});
					logger.Debug("Failed to extract design template zip : " + file);
					FileUtil.ClearDirectory(extractedFolder, false);
					// ignore and go next
					continue;
				}

				var model = new SYMETRODataModel();
				logger.Debug("Parse design template");
				if (SYMETRODataUtil.LoadDocumentSilent(extractedFolder, ref model))
				{
					logger.Debug("Apply default background design");
					vm.ImagePathErrorCount++;
					// apply defatult background design
					var filename = model.GetResourceFullPath("background_landscape.png");
					// Copies background_landscape.png from the application directory over the
					// template's resource of that name, overwriting it.
					File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "background_landscape.png"), filename, true);
					model.Landscape.layout.image = "background_landscape.png";
					modified = true;

					// debug
					String[] tokens = basename.Split('_');
					Int64 syncpointId = Int64.Parse(tokens[0]);
					Int64 contentId = Int64.Parse(tokens[1]);

					// Lookup is only for the log message; a failed lookup logs no path.
					var content = restApi.GetSyncpointContents(syncpointId, contentId);
					String message = String.Format(ResourceService.Current.GetString("String2181") + ResourceService.Current.GetString("String2182"), content?.content_path);
					logger.Debug(message);
				}

				// if no portrait template, nothing to remove
				if (model.Portrait == null)
				{
					logger.Debug("No portlait design template");
				}
				else
				{
					// An image name of four or fewer non-blank characters counts as missing:
					// ".png" (length 4) removes the portrait, while "a.png" (length 5) keeps it.
					if (model.Portrait.layout.image == null || model.Portrait.layout.image.Trim().Length <= 4)
					{
						model.Portrait = null;
						modified = true;

						// debug
						String[] tokens = basename.Split('_');
						Int64 syncpointId = Int64.Parse(tokens[0]);
						Int64 contentId = Int64.Parse(tokens[1]);
						logger.Debug("Remove portlait design template [" + syncpointId + "," + contentId + "]");

						UIDispatch(() =>
						{
							vm.FixedDesigntemplateCount++;
						});
					}
				}

				if (modified)
				{
					try
					{
						// Zips the model's work folder to a temporary file, copies it to
						// destFolder as basename.zip (overwriting any file there), then deletes
						// the temporary zip.
						String fixedFilename = ZipUtil.Zip(SYMETRODataUtil.ToUndoItem(model).Model.WorkFolder);
						File.Copy(fixedFilename, Path.Combine(destFolder, basename + ".zip"), true);
						File.Delete(fixedFilename);
						logger.Debug("Optimized : " + file);
					}
					catch (IOException e)
					{
						logger.Debug("Failed to write optimized design template");
						logger.Debug(e.ToString);
						logger.Debug("Optimize fail");

						// ignore and go next
					}
					catch (Exception)
					{
						logger.Debug("Unexpected exception");
						logger.Debug("Optimize fail");
					}
				}
				// Runs for each validated file whether or not writing succeeded. An exception
				// thrown earlier in the iteration, such as from Int64.Parse, skips it.
				FileUtil.ClearDirectory(extractedFolder, false);
			}
			logger.Debug("End optimize");
		}

		/// <summary>
		/// True only when rootFolder has a devices\ipad folder holding landscape.yaml. The folder
		/// is checked first, so each missing piece logs its own message.
		/// </summary>
		bool ValidateTemplate(String rootFolder)
		{
			String folderpath = Path.Combine(rootFolder, "devices\\ipad");
			String filepath = Path.Combine(folderpath, "landscape.yaml");
			if (!Directory.Exists(folderpath))
			{
				logger.Debug("No 'devices\\ipad' folder in design temlate");
				return false;
			}
			if (!File.Exists(filepath))
			{
				logger.Debug("No 'landscape.yaml' file in 'devices\\ipad' design temlate");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Calls SYNCNELDesignTemplateUtil.AnalyzeContentTree for each entry of the Syncpoints
		/// property and stops at the first one that returns false. The sub-bar spans the content
		/// folders of all syncpoints together and advances once per content. Each valid folder
		/// increments the design-template folder count.
		/// </summary>
		bool AnalyzeContentTree(Syncpoint[] syncpoints, String backupPath)
		{
			logger.Debug("Start backup");
			var total = syncpoints.Sum(sp => sp.content_folder_count);
			foreach (var syncpoint in Syncpoints)
			{
				UIDispatch(() =>
				{
					vm.SubProgressMaximum = total;
				});
				if (!SYNCNELDesignTemplateUtil.AnalyzeContentTree(
					syncpoint,
					backupPath,
					(content) =>
					{   // onEachContents
						UIDispatch(() =>
						{
							vm.SubMessage = content.content_path;
							vm.SubProgressValue++;
						});
					},
					(content) =>
					{   // onEachValidFolders
						UIDispatch(() =>
						{
							vm.TotalDesigntemplatedFolderCount++;
							logger.Debug("Backup [" + content.content_path + "] Design Templete to  [" + backupPath + "\\" + content.syncpoint_id + "_" + content.id + ".zip]");
						});
					}
				))
				{
					return false;
				}
			}
			logger.Debug("Finish backup");
			return true;
		}
	}
}
