using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace VALSANO
{
	public static class FileSystem
	{
		public static string Id = "VALSANO";
#if DEBUG
		public static bool Debug = true;
#else
		public static bool Debug = false;
#endif
		public static string ResPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "res");
		// The worker that runs the queued jobs of the Async forms.
		public static Thread Worker;

		// The application's temp folder is made when asked for.
		public static string PathToApplicationTempFolder(string path)
		{
			return Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Id)).FullName, path);
		}
		public static string PathToApplicationCacheFolder(string path)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Id, "Cache", path);
		}
		public static string PathToApplicationSupportFolder(string path)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Id, path);
		}
		public static string PathToUserSupportFolder(string path)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Id, path);
		}
		public static string PathToApplicationResFolder(string path)
		{
			return Path.Combine(ResPath, path);
		}
		// Expands environment variables; native turns separators into the system's own.
		public static string ExpandPath(string path, bool native = true)
		{
			path = Environment.ExpandEnvironmentVariables(path);
			return native ? path.Replace('/', Path.DirectorySeparatorChar) : path;
		}

		public static bool Has(string path)
		{
			path = ExpandPath(path);
			return File.Exists(path) || Directory.Exists(path);
		}
		public static bool IsDirectory(string path)
		{
			return Directory.Exists(ExpandPath(path));
		}
		// Creates the folder that will hold the path.
		public static bool PrepareFile(string path)
		{
			try
			{
				string folder = Path.GetDirectoryName(ExpandPath(path));
				if (!string.IsNullOrEmpty(folder))
					Directory.CreateDirectory(folder);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		public static bool Delete(string path)
		{
			path = ExpandPath(path);
			try
			{
				if (IsDirectory(path))
					Directory.Delete(path, true);
				else
					File.Delete(path);
			}
			catch (Exception)
			{ }
			return !Has(path);
		}
		public static bool Copy(string src, string dst)
		{
			src = ExpandPath(src);
			dst = ExpandPath(dst);
			try
			{
				if (IsDirectory(src))
				{
					Directory.CreateDirectory(dst);
					return Directory.GetFiles(src, "*", SearchOption.AllDirectories)
						.All(file => Copy(file, Path.Combine(dst, file.Substring(src.Length).TrimStart(Path.DirectorySeparatorChar))));
				}
				PrepareFile(dst);
				File.Copy(src, dst, true);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		public static bool Move(string src, string dst)
		{
			return Has(src) && Copy(src, dst) && Delete(src);
		}
		public static string Read(string path)
		{
			try
			{
				return File.ReadAllText(ExpandPath(path));
			}
			catch (Exception)
			{
				return null;
			}
		}
		public static bool Write(string str, string dst)
		{
			try
			{
				PrepareFile(dst);
				File.WriteAllText(ExpandPath(dst), str);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		// Returns the archive's path, by default the source's with .zip appended.
		public static string Zip(string src, string dst = null)
		{
			src = ExpandPath(src).TrimEnd(Path.DirectorySeparatorChar);
			dst = ExpandPath(string.IsNullOrEmpty(dst) ? src + ".zip" : dst);
			try
			{
				Delete(dst);
				PrepareFile(dst);
				if (IsDirectory(src))
					ZipFile.CreateFromDirectory(src, dst);
				else
					using (ZipArchive zip = ZipFile.Open(dst, ZipArchiveMode.Create))
						zip.CreateEntryFromFile(src, Path.GetFileName(src));
				return dst;
			}
			catch (Exception)
			{
				return null;
			}
		}
		// Returns the folder it unpacked into, by default the archive's path without its extension.
		public static string Unzip(string src, string dst = null)
		{
			src = ExpandPath(src);
			dst = ExpandPath(string.IsNullOrEmpty(dst) ? Path.ChangeExtension(src, null) : dst);
			try
			{
				using (ZipArchive zip = ZipFile.OpenRead(src))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						string path = Path.Combine(dst, entry.FullName.Replace('\\', '/'));
						PrepareFile(path);
						if (entry.Name.Length > 0)
							entry.ExtractToFile(path, true);
					}
				}
				Directory.CreateDirectory(dst);
				return dst;
			}
			catch (Exception)
			{
				return null;
			}
		}
		// Copies a file into the cache folder, under dst or its own name, and returns its path there.
		public static string Cache(string src, string dst = null)
		{
			string path = PathToApplicationCacheFolder(string.IsNullOrEmpty(dst) ? Path.GetFileName(ExpandPath(src)) : dst);
			return Copy(src, path) ? path : "";
		}
		public static void Hide(string path)
		{
			path = ExpandPath(path);
			File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
		}
		// Writes an Internet Shortcut file at dst that opens src.
		public static void CreateShortcut(string src, string dst, string icon)
		{
			Write("[InternetShortcut]\r\nURL=" + new Uri(Path.GetFullPath(ExpandPath(src))).AbsoluteUri + "\r\nIconFile=" + ExpandPath(icon) + "\r\nIconIndex=0\r\n", dst);
		}
		public static string[] GetFiles(string path, string search, int depth)
		{
			return GetFiles(path, search, "", depth);
		}
		// Files under path whose name fits search; regExp, when given, must match the end of their path
		// below path, written with backslashes. A depth of 1 reads path alone, 0 every folder below it.
		public static string[] GetFiles(string path, string search = "*", string regExp = "", int depth = 0)
		{
			path = ExpandPath(path);
			if (!IsDirectory(path))
				return null;
			List<string> files = new List<string>();
			AddFiles(path, search, depth, files);
			Regex filter = new Regex(@"(^|\\)" + regExp + "$", RegexOptions.IgnoreCase);
			return files.Where(file => regExp.Length == 0 || filter.IsMatch(file.Substring(path.Length).TrimStart('/', '\\').Replace('/', '\\')))
				.OrderBy(file => file, StringComparer.Ordinal).ToArray();
		}
		private static void AddFiles(string path, string search, int depth, List<string> files)
		{
			files.AddRange(Directory.GetFiles(path, search));
			if (depth != 1)
				foreach (string folder in Directory.GetDirectories(path))
					AddFiles(folder, search, depth - 1, files);
		}
		public static string[] GetFolders(string path)
		{
			path = ExpandPath(path);
			return IsDirectory(path) ? Directory.GetDirectories(path) : null;
		}

		// Protected for the current user, or for every user of this machine when global.
		public static string Encrypt(string str, bool global = false)
		{
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(str), null, global ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser));
		}
		public static string Decrypt(string str, bool global = false)
		{
			try
			{
				return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(str), null, global ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser));
			}
			catch (Exception)
			{
				return null;
			}
		}

		// Runs a command and returns {"code", "text"} as JSON: its exit code (-1 when it did not end within
		// timeout seconds, 0 for no limit) and what it wrote out. An elevated command runs as administrator, unread.
		public static string Run(string cmd, string args, bool elevated = false, float timeout = 0)
		{
			ProcessStartInfo info = new ProcessStartInfo(ExpandPath(cmd), args) { UseShellExecute = elevated, RedirectStandardOutput = !elevated, CreateNoWindow = true };
			if (elevated)
				info.Verb = "runas";
			string text = "";
			int code = -1;
			try
			{
				using (Process process = Process.Start(info))
				{
					Task<string> output = elevated ? Task.FromResult("") : process.StandardOutput.ReadToEndAsync();
					if (timeout <= 0 || process.WaitForExit((int)(timeout * 1000)))
					{
						process.WaitForExit();
						code = process.ExitCode;
						text = output.Result;
					}
				}
			}
			catch (Exception e)
			{
				text = e.Message;
			}
			return new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "code", code }, { "text", text } });
		}

		public static void AsyncDelete(string[] paths, string data)
		{
			Worker.Queue(new FileDeleteMessage(paths, data));
		}
		public static void AsyncCopy(string[] paths, string data)
		{
			Worker.Queue(new FileCopyMessage(paths, data));
		}
		public static void AsyncMove(string[] paths, string data)
		{
			Worker.Queue(new FileMoveMessage(paths, data));
		}
		public static void AsyncWrite(string contents, string dst)
		{
			Worker.Queue(new FileWriteMessage(contents, dst));
		}
		public static void AsyncUnzip(string[] paths, string data)
		{
			Worker.Queue(new FileUnzipMessage(paths, data));
		}
		public static void AsyncCache(string[] paths, string data)
		{
			Worker.Queue(new FileCacheMessage(paths, data));
		}
		public static void AsyncRun(string cmd, string args, string data)
		{
			Worker.Queue(new RunMessage(cmd, args, data));
		}

		// Does the job of a message on the worker: paths come one by one (delete) or as source and destination pairs.
		public static Message Execute(Message msg)
		{
			string[] data = msg.Data;
			switch (msg.Cmd)
			{
				case Message.Command.DELETE:
					foreach (string path in data)
						msg.AppendAnswer(Delete(path));
					break;
				case Message.Command.COPY:
				case Message.Command.MOVE:
				case Message.Command.UNZIP:
				case Message.Command.CACHE:
					for (int i = 0; i + 1 < data.Length; i += 2)
					{
						if (msg.Is(Message.Command.COPY))
							msg.AppendAnswer(Copy(data[i], data[i + 1]));
						else if (msg.Is(Message.Command.MOVE))
							msg.AppendAnswer(Move(data[i], data[i + 1]));
						else if (msg.Is(Message.Command.UNZIP))
							msg.AppendAnswer(Unzip(data[i], data[i + 1]) != null);
						else
							msg.AppendAnswer(Cache(data[i], data[i + 1]).Length > 0);
					}
					break;
				case Message.Command.WRITE:
					msg.AppendAnswer(Write(data[0], data[1]));
					break;
				case Message.Command.RUN:
					msg.AppendAnswer(Run(data[0], data[1], false, float.Parse(data[2])));
					break;
			}
			return msg;
		}

		public static string[] Choose(string filters, string text, bool multi)
		{
			using (OpenFileDialog dialog = new OpenFileDialog { Filter = filters, Title = text, Multiselect = multi })
				return dialog.ShowDialog() == DialogResult.OK ? dialog.FileNames : new string[0];
		}
		public static string[] ChooseFolders(string text, bool multi)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = text })
				return dialog.ShowDialog() == DialogResult.OK ? new string[] { dialog.SelectedPath } : new string[0];
		}
		public static string SaveAs(string contents, string filters, string name, string text)
		{
			using (SaveFileDialog dialog = new SaveFileDialog { Filter = filters, FileName = name, Title = text })
				return dialog.ShowDialog() == DialogResult.OK && Write(contents, dialog.FileName) ? dialog.FileName : "";
		}
	}
}
