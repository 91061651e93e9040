/*
 * Builds a folder of .NET Framework files named "files" beside the program by copying them from
 * the Windows directory. Main first clears files left by an earlier run (asking first unless
 * "/noprompts" is given). It then copies a fixed list of directory trees and single files, using
 * paths relative to both roots. The helpers join those relative paths onto SystemRoot and
 * FilesDirectory, and N_CopyDir recurses through subfolders. Any exception that escapes a copy
 * stops all the remaining copies, and Main reports it. DisplayPrompts is set once at the start and
 * read by Quit so that unattended runs never wait for a key.
 */
using System;
using System.IO;

namespace CopyNETFiles_BartPE
{

static class CopyNETFiles_BartPE
{

	/// <summary>
	/// Set in Main before anything else reads it; Quit and the re-copy check both depend on it.
	/// </summary>
	private static bool DisplayPrompts;
	/// <summary>
	/// Root of every destination path; the copy helpers append a relative path to it.
	/// </summary>
	private static string FilesDirectory = My.MyProject.Application.Info.DirectoryPath + "\\files";
	private static string SystemRoot = Environment.ExpandEnvironmentVariables("%SystemRoot%");

	[STAThread]
	public static void Main()
	{
		string Answer = "";
		
		Console.Title = ".NET Framework 2.0 Plug-In - BartPE Edition - CopyNETFiles";
		
		// Should the user be asked?
		DisplayPrompts = true;
		// Only the first argument is checked, and ToLower makes "/NOPROMPTS" match too.
		if (My.MyProject.Application.CommandLineArgs.Count > 0 && My.MyProject.Application.CommandLineArgs[0].ToLower() == "/noprompts")
		{
			DisplayPrompts = false;
		}
		
		// Welcome Screen
		Console.WriteLine("***************************************************************");
		Console.WriteLine("*               .NET Framework 2.0 Plug-In                    *");
		Console.WriteLine("*            by Alex Sample (www.sample.example)              *");
		Console.WriteLine("*                   BETA 3 (10-28-2006)                       *");
		Console.WriteLine("*                     BartPE Edition                          *");
		Console.WriteLine("***************************************************************");
		Console.WriteLine();

		// Deletes the existing files
		if (Directory.Exists(FilesDirectory))
		{
			if (DisplayPrompts)
			{
				Console.WriteLine("The .NET Framework 2.0 Files have already been copied!");
				Console.WriteLine("Do you want to re-copy them?");
				Answer = YesNoQuestion();
			}

			// With prompts off, Answer stays "", so the short-circuit on !DisplayPrompts alone
			// chooses deletion.
			if (!DisplayPrompts || Answer == "y")
			{
				// The Answer is YES!
				Console.WriteLine("Deleting old files...");
				// Passed by ref only because the helper's signature needs it; the helper does not
				// reassign it. The helper removes files in every subfolder but does not remove the
				// folders themselves.
				N_DeleteDirectory(ref FilesDirectory);
			}
			else
			{
				// The Answer is NO!
				return;
			}
		}
		else if (DisplayPrompts)
		{
			Console.WriteLine("To get the best results, you should run this Setup Program on a Computer, which has no .NET Developer Product like Visual Studio installed.");
			Console.WriteLine("Otherwise many files, which aren't needed for running typical .NET Applications, will be copied into the BartPE System.");
			Console.WriteLine("Also errors might occur, because some Visual Studio Files have very long Path Names and Windows only allows 260 Characters for a Path Name.");
			Console.WriteLine();
			Console.WriteLine("Press any key to begin copying the files.");
			Console.ReadKey(true);
		}

		// Begins copying
		try
		{
			// Directories
			string Source_Directory = "Assembly\\GAC_MSIL";
			string Destination_Directory = "Assembly\\GAC_MSIL";
			// Both arguments are relative; N_CopyDirectory resolves them under SystemRoot and
			// FilesDirectory and copies the whole tree.
			N_CopyDirectory(ref Source_Directory, ref Destination_Directory);

			Source_Directory = "Assembly\\GAC_32";
			Destination_Directory = "Assembly\\GAC_32";
			N_CopyDirectory(ref Source_Directory, ref Destination_Directory);

			Source_Directory = "Assembly\\NativeImages_v2.0.50727_32";
			Destination_Directory = "Assembly\\NativeImages_v2.0.50727_32";
			N_CopyDirectory(ref Source_Directory, ref Destination_Directory);

			Source_Directory = "Microsoft.NET\\Framework";
			Destination_Directory = "Microsoft.NET\\Framework";
			// Copies only the files directly in Framework; its subfolders are not copied here, and
			// the next call brings in just one of them recursively.
			N_CopyFilesInDirectory(ref Source_Directory, ref Destination_Directory);

			Source_Directory = "Microsoft.NET\\Framework\\v2.0.50727";
			Destination_Directory = "Microsoft.NET\\Framework\\v2.0.50727";
			N_CopyDirectory(ref Source_Directory, ref Destination_Directory);

			// N_CopyFile does not create its target folder, so the folder must exist before the
			// single-file copies below, or File.Copy throws.
			Directory.CreateDirectory(FilesDirectory + "\\Microsoft.NET\\Framework\\v1.0.3705");
			
			// Files
			string Source_File = SystemRoot + "\\Microsoft.NET\\Framework\\v1.0.3705\\installutil.exe.config";
			Destination_Directory = "Microsoft.NET\\Framework\\v1.0.3705";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Source_File = SystemRoot + "\\Microsoft.NET\\Framework\\v1.0.3705\\mscormmc.cfg";
			Destination_Directory = "Microsoft.NET\\Framework\\v1.0.3705";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Source_File = SystemRoot + "\\Microsoft.NET\\Framework\\v1.0.3705\\mscormmc.dll";
			Destination_Directory = "Microsoft.NET\\Framework\\v1.0.3705";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Source_File = SystemRoot + "\\Microsoft.NET\\Framework\\v1.0.3705\\regsvcs.exe.config";
			Destination_Directory = "Microsoft.NET\\Framework\\v1.0.3705";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Directory.CreateDirectory(FilesDirectory + "\\Microsoft.NET\\Framework\\v1.1.4322");

			Source_File = SystemRoot + "\\Microsoft.NET\\Framework\\v1.1.4322\\gacutil.exe.config";
			Destination_Directory = "Microsoft.NET\\Framework\\v1.1.4322";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Source_File = SystemRoot + "\\Microsoft.NET\\Framework\\v1.1.4322\\regsvcs.exe.config";
			Destination_Directory = "Microsoft.NET\\Framework\\v1.1.4322";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Source_File = SystemRoot + "\\system32\\mscoree.dll";
			// An empty destination places these files directly in FilesDirectory.
			Destination_Directory = "";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Source_File = SystemRoot + "\\system32\\mscorier.dll";
			Destination_Directory = "";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Source_File = SystemRoot + "\\system32\\mscories.dll";
			Destination_Directory = "";
			N_CopyFile(ref Source_File, ref Destination_Directory);

			Source_File = SystemRoot + "\\system32\\mui\\0409\\mscorees.dll";
			Destination_Directory = "";
			N_CopyFile(ref Source_File, ref Destination_Directory);
		}
		catch (PathTooLongException)
		{
			// If the Path to a File is longer than 260 Characters
			Console.WriteLine();
			Console.WriteLine("An Error occured! The Path of a File is too long!");
			Console.WriteLine();
			Console.WriteLine("Possible Solutions:");
			Console.WriteLine("  1. If you are running this Program on a Computer, which has a .NET Developer");
			Console.WriteLine("     Product like Visual Studio installed, run it on a Computer with only a");
			Console.WriteLine("     clean .NET Framework 2.0 Installation.");
			Console.WriteLine();
			Console.WriteLine("  2. Reduce the Length of the Path to your PE Builder Directory.");
			Console.WriteLine("     For example: If the Path to your PE Builder Directory is ");
			Console.WriteLine("     \"C:\\Program Files\\Tools\\PE-Tools\\PE Builder\", it helps to move this ");
			Console.WriteLine("     Directory to \"C:\\PEBuilder\".");
			Quit();

			return;
		}
		catch (Exception GeneralEx)
		{
			Console.WriteLine();
			Console.WriteLine("Unknown exception occured!");
			Console.WriteLine("Information about this exception:");
			Console.WriteLine();
			Console.WriteLine(GeneralEx.ToString());
			Quit();

			return;
		}
		
		// It successfully finished!
		Console.WriteLine();
		Console.WriteLine("Finished successfully!");
		Quit();
	}



	/// <summary>
	/// Recursively copies every file and subfolder of sourceDirectory (a full path) into
	/// destinationDirectory (also a full path). It creates the target first so that File.Copy has a
	/// folder to write into.
	/// </summary>
	private static void N_CopyDir(ref string sourceDirectory, ref string destinationDirectory)
	{
		Directory.CreateDirectory(destinationDirectory);

		int Counter;
		string CurrFilename;
        string[] DirectoryFilenames = Directory.GetFiles(sourceDirectory);
		
		// Copies the Files
		for (Counter = 0; Counter < DirectoryFilenames.Length; Counter++)
		{
			CurrFilename = DirectoryFilenames[Counter];
			try
			{
				// The target name is the file name of the path, e.g. "C:\Windows\x\a.dll"
				// becomes destinationDirectory + "\a.dll". The true flag overwrites a file left by
				// an earlier run.
				File.Copy(CurrFilename, destinationDirectory + "\\" + Path.GetFileName(CurrFilename), true);
			}
			catch (UnauthorizedAccessException)
			{
				// The copy is skipped without stopping the run; the message is suppressed only for
				// paths containing ".config.cch.". Other exception types are not caught here and
				// reach Main.
				if (!CurrFilename.Contains(".config.cch."))
				{
					Console.WriteLine("Could not copy File: " + CurrFilename);
				}
			}
		}

		// Scans Subdirectories
		int Counter2;
        string[] Subdirectories = Directory.GetDirectories(sourceDirectory);
		string NewDestinationDirectory;
		
		for (Counter2 = 0; Counter2 < Subdirectories.Length; Counter2++)
		{
			CurrFilename = Subdirectories[Counter2];
			// Slashes are normalised to backslashes before the match, and that one subtree is left
			// out with everything below it.
			if (!CurrFilename.Replace('/', '\\').Contains("\\Microsoft.NET\\Framework\\v2.0.50727\\Microsoft .NET Framework 2.0"))
			{
				// For example, "C:\Windows\Microsoft.NET\Framework\v2.0.50727\CONFIG" maps to
				// destinationDirectory + "\CONFIG".
				NewDestinationDirectory = destinationDirectory + "\\" + Path.GetFileName(CurrFilename);
				N_CopyDir(ref CurrFilename, ref NewDestinationDirectory);
			}
		}
	}
	
	
	/// <summary>
	/// Deletes every file under inputDirectory, depth first through subfolders, and leaves the
	/// folder structure in place.
	/// </summary>
	private static void N_DeleteDirectory(ref string inputDirectory)
	{
		int Counter;
		string CurrFilename;
        string[] FilenamesToDelete = Directory.GetFiles(inputDirectory);

		// Deletes the Files
		for (Counter = 0; Counter < FilenamesToDelete.Length; Counter++)
		{
			CurrFilename = FilenamesToDelete[Counter];
			try
			{
				File.Delete(CurrFilename);
			}
			catch (UnauthorizedAccessException)
			{
				// Sets the Files back to Normal if Read-Only is enabled
				File.SetAttributes(CurrFilename, File.GetAttributes(CurrFilename) & ~FileAttributes.ReadOnly);
				File.Delete(CurrFilename);
			}
		}

		// Deletes the Files in the Subdirectories
		int Counter2;
        string[] SubdirectoriesToScan = Directory.GetDirectories(inputDirectory);
		
		for (Counter2 = 0; Counter2 < SubdirectoriesToScan.Length; Counter2++)
		{
			CurrFilename = SubdirectoriesToScan[Counter2];
			N_DeleteDirectory(ref CurrFilename);
		}
	}
	
	
	/// <summary>
	/// For example, "Assembly\GAC_32" becomes SystemRoot + "\Assembly\GAC_32" as the source and
	/// FilesDirectory + "\Assembly\GAC_32" as the target.
	/// </summary>
	private static void N_CopyDirectory(ref string sourceDirectory, ref string destinationDirectory)
	{
		Console.WriteLine("Copying Directory \"" + SystemRoot + "\\" + sourceDirectory + "\"...");
		
		string SourceDir = SystemRoot + "\\" + sourceDirectory;
		string DestinationDir = FilesDirectory + "\\" + destinationDirectory;
		
		N_CopyDir(ref SourceDir, ref DestinationDir);
	}
	
	
	/// <summary>
	/// sourceFile is a full path, while destinationDirectory is relative to FilesDirectory and must
	/// already exist. The true flag overwrites an existing copy.
	/// </summary>
	private static void N_CopyFile(ref string sourceFile, ref string destinationDirectory)
	{
		Console.WriteLine("Copying File \"" + sourceFile + "\"...");
		File.Copy(sourceFile, FilesDirectory + "\\" + destinationDirectory + "\\" + Path.GetFileName(sourceFile), true);
	}
	
	
	/// <summary>
	/// Waits for a key only in prompt mode, so a "/noprompts" run ends without blocking.
	/// </summary>
	private static void Quit()
	{
		if (DisplayPrompts)
		{
			Console.WriteLine();
			Console.WriteLine("Press any key to exit.");
			Console.ReadKey(true);
		}
	}
	
	
	/// <summary>
	/// Copies the top-level files of a folder under SystemRoot, without recursing, into the
	/// matching folder under FilesDirectory.
	/// </summary>
	private static void N_CopyFilesInDirectory(ref string sourceDirectory, ref string destinationDirectory)
	{
		// Created here because N_CopyFile expects the target folder to exist.
		Directory.CreateDirectory(FilesDirectory + "\\" + destinationDirectory);
		
		int Counter;
		string CurrFilename;
        // Each returned entry is a full path, which is the form N_CopyFile expects for its source.
        string[] FilesToCopy = Directory.GetFiles(SystemRoot + "\\" + sourceDirectory);

		for (Counter = 0; Counter < FilesToCopy.Length; Counter++)
		{
			CurrFilename = FilesToCopy[Counter];
			N_CopyFile(ref CurrFilename, ref destinationDirectory);
		}
	}
	
	
	/// <summary>
	/// Repeats until the key is y or n, in either case, and returns it in lower case.
	/// </summary>
	private static string YesNoQuestion()
	{
		string Answer;

		// The Answer must either be "y" od "n"
		do
		{
			Console.WriteLine("Enter Y for Yes or N for No.");
			// Passing true keeps the key from being echoed, which is why the next line prints it.
			Answer = Console.ReadKey(true).KeyChar.ToString().ToLower();
			Console.WriteLine("Pressed key: " + Answer);
		}
		while (!(Answer == "y" || Answer == "n"));
		return Answer;
	}

}

}
