/*
 * Two-way sync of label templates between the local database and a shared folder of .plabel JSON
 * files. Sync first imports each folder file that is newer than the template with the same name,
 * then exports each template whose file is missing or older. The result is that a change made on
 * either side ends up on both. Templates and files are matched by name, ignoring case, with a
 * two-second tolerance on times. A failure on one file or template is added to Result.Errors and
 * the loop goes on to the next.
 */
using System.Text;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Data;

/// <summary>
/// "Shared folder" label sync. A network drive / NAS / Dropbox folder holding .plabel files that
/// every copy of the app reads and writes, so the same labels work in Malaysia, Indonesia, etc.
/// without user accounts. Updated = file write time, which is compared between the two sides
/// rather than comparing clocks (two machines' clocks do not match).
/// </summary>
public static class TemplateSync
{
    public const string Extension = ".plabel";

    public sealed record Result(int Sent, int Received, List<string> Errors);

    /// <summary>
    /// Replaces each character that is invalid in a file name with '-', so "Box/Small" becomes
    /// "Box-Small"; a null name, or one that trims to nothing, becomes "label".
    /// </summary>
    public static string SafeFileName(string name)
    {
        var bad = Path.GetInvalidFileNameChars();
        var clean = new string((name ?? "label").Select(c => bad.Contains(c) ? '-' : c).ToArray()).Trim();
        return clean.Length == 0 ? "label" : clean;
    }

    public static void WriteFile(string path, LabelDocument doc) =>
        File.WriteAllText(path, doc.ToJson(), Encoding.UTF8);

    public static LabelDocument ReadFile(string path) =>
        LabelDocument.FromJson(File.ReadAllText(path, Encoding.UTF8));

    // the thumbnail is optional and passed in by the caller
    public static Result Sync(Database db, string folder, Func<LabelDocument, byte[]?>? thumbnail)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            throw new DirectoryNotFoundException("The shared folder cannot be found. Check it in Settings.");

        int sent = 0, received = 0;
        var errors = new List<string>();
        // Template names must be unique ignoring case: a duplicate makes ToDictionary throw here,
        // before any file is read and outside the per-file error handling.
        var known = db.ListTemplates().ToDictionary(t => t.Name, t => t, StringComparer.OrdinalIgnoreCase);

        foreach (var file in Directory.GetFiles(folder, "*" + Extension))
        {
            try
            {
                var modified = File.GetLastWriteTime(file);
                var doc = ReadFile(file);
                // A file we already have, unchanged since, is left alone. Two-second slack because
                // FAT/network folders store the write time at a coarser resolution than NTFS.
                if (known.TryGetValue(doc.Name, out var theirs) && theirs.Updated >= modified.AddSeconds(-2))
                    continue;
                // theirs is null when no template has this name, so a null Id is passed; the
                // thumbnail callback runs only for files that are actually imported, and a null
                // callback gives a null thumbnail. The template keeps the file's time, so the
                // export pass below does not send it back.
                db.SaveTemplate(theirs?.Id, doc, thumbnail?.Invoke(doc), modified);
                received++;
            }
            catch (Exception ex) { errors.Add(Path.GetFileName(file) + ": " + ex.Message); }
        }

        // template names are unique, so Name is a safe key
        foreach (var t in db.ListTemplates())
        {
            try
            {
                // The list is read again, so templates imported in the first pass are seen here
                // too.
                var file = Path.Combine(folder, SafeFileName(t.Name) + Extension);
                // Exports only when the file is missing or older than the template by more than
                // two seconds, e.g. Updated 10:00:05 against a file time of 10:00:02 writes the
                // file.
                if (File.Exists(file) && File.GetLastWriteTime(file) >= t.Updated.AddSeconds(-2)) continue;
                WriteFile(file, db.LoadTemplate(t.Id));
                // keep the file's time in step with the template so a second machine in the same
                // sync pass does not bounce it straight back
                File.SetLastWriteTime(file, t.Updated);
                sent++;
            }
            catch (Exception ex) { errors.Add(t.Name + ": " + ex.Message); }
        }
        return new Result(sent, received, errors);
    }
}
