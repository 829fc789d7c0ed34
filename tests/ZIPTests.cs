using System;
using System.IO;
using System.IO.Compression;
using AnimeVisionInstaller.Generic;
using Xunit;

namespace AnimeVisionInstaller.Tests
{
	// Calls ZIP.Extract as frmMain.DBCompleted does: the database zip flattened into <install>\DB\,
	// the program zip extracted with its paths into <install>\.
	public class ZIPTests : IDisposable
	{
		static readonly string Sep = Path.DirectorySeparatorChar.ToString();
		readonly string Root = Path.Combine(Path.GetTempPath(), "zip-tests-" + Guid.NewGuid().ToString("N"));
		readonly string Install;

		public ZIPTests()
		{
			Install = Path.Combine(Root, "Install");
			Directory.CreateDirectory(Install);
		}

		public void Dispose()
		{
			Directory.Delete(Root, true);
		}

		string WriteZip(string name, params (string Entry, string Text)[] entries)
		{
			string zipFile = Path.Combine(Install, name);
			using (ZipArchive archive = ZipFile.Open(zipFile, ZipArchiveMode.Create))
			{
				foreach (var (entry, text) in entries)
				{
					ZipArchiveEntry item = archive.CreateEntry(entry);
					if (text != null)
					{
						using (StreamWriter writer = new StreamWriter(item.Open()))
						{
							writer.Write(text);
						}
					}
				}
			}
			return zipFile;
		}

		[Fact]
		public void InstallExtractsDatabaseFlatAndProgramWithoutItsTopFolder()
		{
			string db = WriteZip("DB.Zip", ("data/AnimeVision.mdf", "mdf"), ("data/images/cover.jpg", "jpg"));
			string core = WriteZip("Core.Zip", ("Release/", null), ("Release/AnimeVision.exe", "exe"),
				("Release/lang/", null), ("Release/lang/en.txt", "en"));
			Directory.CreateDirectory(Install + Sep + "DB" + Sep);

			ZIP.Extract(db, Install + Sep + "DB" + Sep, false);
			ZIP.Extract(core, Install + Sep, true);

			Assert.Equal("mdf", File.ReadAllText(Path.Combine(Install, "DB", "AnimeVision.mdf")));
			Assert.Equal("jpg", File.ReadAllText(Path.Combine(Install, "DB", "cover.jpg")));
			Assert.False(Directory.Exists(Path.Combine(Install, "DB", "data")));
			Assert.Equal("exe", File.ReadAllText(Path.Combine(Install, "AnimeVision.exe")));
			Assert.Equal("en", File.ReadAllText(Path.Combine(Install, "lang", "en.txt")));
			Assert.False(Directory.Exists(Path.Combine(Install, "Release")));
		}

		[Fact]
		public void ProgramZipWithRootFilesAndNoFolderEntriesIsExtracted()
		{
			string core = WriteZip("Core.Zip", ("readme.txt", "root"), ("Release/lang/en.txt", "en"));

			ZIP.Extract(core, Install + Sep, true);

			Assert.Equal("root", File.ReadAllText(Path.Combine(Install, "readme.txt")));
			Assert.Equal("en", File.ReadAllText(Path.Combine(Install, "lang", "en.txt")));
		}

		[Fact]
		public void ProgramEntriesOutsideTheInstallFolderAreSkipped()
		{
			string core = WriteZip("Core.Zip", ("Release/", null), ("Release/../escaped.txt", "no"),
				("Release/../outside/", null), ("Release/kept.txt", "yes"));

			ZIP.Extract(core, Install + Sep, true);

			Assert.False(File.Exists(Path.Combine(Root, "escaped.txt")));
			Assert.False(Directory.Exists(Path.Combine(Root, "outside")));
			Assert.Equal("yes", File.ReadAllText(Path.Combine(Install, "kept.txt")));
		}
	}
}
