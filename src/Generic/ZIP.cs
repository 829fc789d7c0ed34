/*
 * Unpacks a zip archive with SharpZipLib into a base folder, either keeping each entry's path
 * without its first folder or flattening entries to bare file names. Each target is checked
 * against the base folder first, and entries resolving outside it are skipped.
 */
using System; 
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace AnimeVisionInstaller.Generic
{
	static class ZIP
	{
		internal static void Extract(string zipFile, string BasePath, bool ExtractPath)
		{
			using (ZipInputStream zip = new ZipInputStream(File.Open(zipFile,FileMode.Open)))
			{
				ZipEntry Entry;
				while ((Entry = zip.GetNextEntry()) != null)
				{
					if (Entry.IsDirectory)
					{
						if (ExtractPath && !Directory.Exists(Entry.Name))
						{
							// Drops everything up to and including the first slash, so "pkg/data/"
							// becomes "data/"; with no slash IndexOf gives -1 and the whole name
							// is kept.
							string Name = Entry.Name.Substring(Entry.Name.IndexOf("/") + 1);
							if (IsInsideBase(BasePath, BasePath + Name))
							{
								Directory.CreateDirectory(BasePath + Name);
							}
						}
					}
					else
					{
						string Target;
						if (ExtractPath)
						{
							string Name = Entry.Name.Substring(Entry.Name.IndexOf("/") + 1);
							Target = BasePath + Name;
						}
						else
						{
							Target = BasePath + System.IO.Path.GetFileName(Entry.Name);
						}
						// A name such as "../x" resolves outside BasePath and is skipped instead
						// of written.
						if (!IsInsideBase(BasePath, Target))
						{
							continue;
						}
						Directory.CreateDirectory(Path.GetDirectoryName(Target));
						using (FileStream File = System.IO.File.Create(Target))
						{
							long Size = Entry.Size;
							// A non-positive declared size, meaning unknown or empty, falls back
							// to a 4096-byte buffer.
							byte[] Buffer = new byte[Size > 0 ? Size : 4096];
							while (true)
							{
								Size = zip.Read(Buffer, 0, Buffer.Length);
								if (Size > 0)
								{
									File.Write(Buffer, 0, (int)Size);
								}
								else
								{
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The trailing separator stops "C:\App" matching "C:\AppOther"; a target equal to the base
		/// itself also counts as inside.
		/// </summary>
		private static bool IsInsideBase(string BasePath, string Target)
		{
			string Root = Path.GetFullPath(string.IsNullOrEmpty(BasePath) ? "." : BasePath);
			if (!Root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				Root += Path.DirectorySeparatorChar;
			}
			string Full = Path.GetFullPath(string.IsNullOrEmpty(Target) ? "." : Target);
			if (!Full.EndsWith(Path.DirectorySeparatorChar.ToString()) && string.Equals(Full + Path.DirectorySeparatorChar, Root, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return Full.StartsWith(Root, StringComparison.OrdinalIgnoreCase);
		}
	}
}
