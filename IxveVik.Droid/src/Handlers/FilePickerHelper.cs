/*
 * Resolves a Uri returned by a file or media picker to a local filesystem path.
 * GetUriRealPathAboveKitkat and GetPath each sort the Uri by scheme and provider authority. They
 * then take the path straight from the Uri or document id, look up the _data column through
 * ContentResolver queries, or copy the content into the app cache and return the copy's path.
 * Download copies go through GetDocumentCacheDir, GenerateFileName, which reserves a unique empty
 * file, and SaveFileFromUri. In GetUriRealPathAboveKitkat, photo and docs-storage content is
 * copied to the cache root by GetDriveFilePath. When nothing is found, GetPath falls back to the
 * Uri's own text.
 */
using System;
using System.IO;
using System.Text;
using Android;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Provider;
using AndroidX.Core.App;
using Java.IO;
using Console = System.Console;
using File = Java.IO.File;
using Uri = Android.Net.Uri;
namespace IxveVik.Droid.Handlers;

public static class FilePickerHelper
{
    /// <summary>
    /// GetLocalPath treats Uris with this authority as carrying the file path as their document id.
    /// </summary>
    public const string AUTHORITY = "fr.prod.nortato.fileprovider";
    /// <summary>
    /// Name of the cache subfolder that holds copied download documents.
    /// </summary>
    public const string DOCUMENTS_DIR = "documents";

    /*
     * Used to resolve Uri that is not easily found in Android Kitkat
     * It will copy file in cache directory and store it in the app.
     */
	public static string GetUriRealPathAboveKitkat(Context context, Uri uri)
    {
        // The permission request is asynchronous and not awaited, so resolution goes on with
        // whatever permissions are already granted.
        ActivityCompat.RequestPermissions(context as Activity, new string[]
        {
            "android.permission.ACCESS_ALL_DOWNLOAD",
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage
        }, 1);

        // Empty string is returned when nothing matches, but the downloads branch can return null
        // when the copy target cannot be created, and the Drive/Photos branch when the copy fails.
        string ret = "";
        if (context != null && uri != null)
        {
            if (IsFileUri(uri))
            {
                ret = uri.Path;
            }
            else if (IsDocumentUri(context, uri))
            {
                // Get uri related document id.
                string documentId = DocumentsContract.GetDocumentId(uri);

                // Get uri authority.
                string uriAuthority = uri.Authority;

                // Each authority check below compares the exact provider string; an authority that
                // matches none of them leaves the result empty.
                if (IsMediaDoc(uriAuthority))
                {
                    // Media document ids read type:id. For example, image:42 selects the images
                    // table and queries the row with _id 42. An id without exactly one colon
                    // leaves the result empty.
                    string[] idArr = documentId.Split(":", StringSplitOptions.None);
                    if (idArr.Length == 2)
                    {
                        // First item is document type.
                        string docType = idArr[0];

                        // Second item is document real id.
                        string realDocId = idArr[1];

                        // Get content uri by document type.
                        Uri mediaContentUri = MediaStore.Files.GetContentUri("external");
                        // Other types, such as "document", fall back to the files table set just
                        // above, which holds every media row.
                        if ("image".Equals(docType))
                        {
                            mediaContentUri = MediaStore.Images.Media.ExternalContentUri;
                        }
                        else if ("video".Equals(docType))
                        {
                            mediaContentUri = MediaStore.Video.Media.ExternalContentUri;
                        }
                        else if ("audio".Equals(docType))
                        {
                            mediaContentUri = MediaStore.Audio.Media.ExternalContentUri;
                        }

                        string whereClaus = "_id = ?";

                        // Get media data.
                        ret = GetImageRealPath(context.ContentResolver, mediaContentUri, whereClaus, new[] { realDocId });
                    }

                }
                else if (IsDownloadDoc(uriAuthority))
                {
                    string id = DocumentsContract.GetDocumentId(uri);

                    // Download ids with a raw: prefix carry the file path itself. For example,
                    // raw:/storage/emulated/0/Download/a.pdf returns
                    // /storage/emulated/0/Download/a.pdf at once, skipping everything below.
                    if (id != null && id.StartsWith("raw:", StringComparison.Ordinal))
                    {
                        return id.Substring(4);
                    }

                    // Android 7.0 has no "raw:" prefix. Reference: PickiT
                    foreach (var contentUriPrefix in new string[] { "content://downloads/public_downloads", "content://downloads/my_downloads", "content://downloads/all_downloads" })
                    {
                        // A numeric id is tried against each downloads table in turn, and the
                        // first non-null _data value wins. A failing query is logged and the next
                        // table is tried. A non-numeric id skips every table.
                        if (long.TryParse(id, out var longId))
                        {
                            var contentUri = ContentUris.WithAppendedId(
                                Uri.Parse(contentUriPrefix),
                                longId);
                            try
                            {
                                string path = GetDataColumn(context, contentUri, null, null);
                                if (path != null)
                                {
                                    return path;
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }
                        }
                    }

                    // With no path found, the content is copied into the documents cache folder
                    // under its display name. An exception while copying leaves this method
                    // instead of returning a path.
                    string destinationPath = GetFileName(context, uri);

                    File documentCacheDir = GetDocumentCacheDir(context);
                    File file = GenerateFileName(destinationPath, documentCacheDir);
                    string destinationPath_ = null;
                    // A null file means no name was found or the name could not be reserved, and
                    // the result becomes null.
                    if (file != null)
                    {
                        destinationPath_ = file.AbsolutePath;
                        SaveFileFromUri(context, uri, destinationPath_);
                    }

                    ret = destinationPath_;
                }
                else if (IsExternalStoreDoc(uriAuthority))
                {
                    string[] idArr = documentId.Split(":", StringSplitOptions.None);
                    if (idArr.Length == 2)
                    {
                        string type = idArr[0];
                        string realDocId = idArr[1];

                        // Only the primary volume is mapped: primary:DCIM/a.jpg becomes the
                        // external storage directory plus /DCIM/a.jpg. Other volume ids leave the
                        // result empty.
                        if ("primary".Equals(type, StringComparison.InvariantCultureIgnoreCase))
                        {
                            ret = Android.OS.Environment.ExternalStorageDirectory + "/" + realDocId;
                        }
                    }
                }
            }
            else if (IsContentUri(uri))
            {
                // Photos and docs-storage authorities are copied into the cache by
                // GetDriveFilePath. Every other content Uri is queried with no selection, and the
                // data column of its first row is returned.
                if (IsGooglePhotoDoc(uri.Authority) || IsGoogleDoc(uri.Authority))
                {
                    ret = GetDriveFilePath(uri, context);
                }
                else
                {
                    ret = GetImageRealPath(context.ContentResolver, uri, null);
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Projects only the _data column and reads it from the first row, returning null when the
    /// cursor is null or empty. A missing column throws from GetColumnIndexOrThrow. The cursor is
    /// closed in finally on every path, including that throw.
    /// </summary>
    public static string GetDataColumn(Context context, Uri uri, string selection, string[] selectionArgs)
    {
        ICursor cursor = null;
        string column = "_data";
        string[] projection = { column };

        try
        {
            cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
            if (cursor != null && cursor.MoveToFirst())
            {
                int columnIndex = cursor.GetColumnIndexOrThrow(column);
                return cursor.GetString(columnIndex);
            }
        }
        finally
        {
            cursor?.Close();
        }

        return null;
    }

    /**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is {@link LocalStorageProvider}.
     */
    public static bool IsLocalStorageDocument(Uri uri)
    {
        // Calling Equals on the literal returns false rather than throwing when the authority is
        // null; the other authority checks below use the same form.
        return AUTHORITY.Equals(uri.Authority);
    }

    /**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is ExternalStorageProvider.
     */
    public static bool IsExternalStorageDocument(Uri uri)
    {
        return "com.android.externalstorage.documents".Equals(uri.Authority);
    }

    /**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is DownloadsProvider.
     */
    public static bool IsDownloadsDocument(Uri uri)
    {
        return "com.android.providers.downloads.documents".Equals(uri.Authority);
    }

    /**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is MediaProvider.
     */
    public static bool IsMediaDocument(Uri uri)
    {
        // Tests the same authority as IsMediaDoc, but takes the Uri rather than its authority
        // string.
        return "com.android.providers.media.documents".Equals(uri.Authority);
    }

    private static bool IsDocumentUri(Context ctx, Uri uri)
    {
        // Null guard around DocumentsContract.IsDocumentUri: a null argument gives false.
        bool ret = false;
        if (ctx != null && uri != null)
        {
            ret = DocumentsContract.IsDocumentUri(ctx, uri);
        }

        return ret;
    }

    public static string GetFileName(Context context, Uri uri)
    {
        // A null MIME type sends the lookup through GetPath and takes the last path segment; for
        // example, /storage/emulated/0/Download/a.pdf gives a.pdf. Otherwise the display-name
        // column of the first row is read.
        string mimeType = context.ContentResolver.GetType(uri);
        string filename = null;

        if (mimeType == null && context != null)
        {
            string path = GetPath(context, uri);
            if (path == null)
            {
                filename = GetName(uri.ToString());
            }
            else
            {
                File file = new File(path);
                filename = file.Name;
            }
        }
        else
        {
            // The cursor is closed in finally even when reading the name throws; a null cursor
            // leaves the name null.
            ICursor returnCursor = context.ContentResolver.Query(uri, null, null, null, null);
            if (returnCursor != null)
            {
                try
                {
                    int nameIndex = returnCursor.GetColumnIndex(OpenableColumns.DisplayName);
                    // An empty cursor or a missing display-name column leaves the name null.
                    if (nameIndex >= 0 && returnCursor.MoveToFirst())
                    {
                        filename = returnCursor.GetString(nameIndex);
                    }
                }
                finally
                {
                    returnCursor.Close();
                }
            }
        }

        return filename;
    }

    /**
     * Get the full file path from a Uri. This is done by using the preferred method for the OS and datasource.
     * <br/><br/>
     *
     * Content Providers are first asked for a _data response, and if they don't provide one, we fallback on our own implementation.
     *
     * @param context Context used to execute the query, can not be null.
     * @param uri The Uri to query, can not be null.
     * @return returns the full file path for the Uri.
     */
    public static string GetPath(Context context, Uri uri)
    {
        var result = GetLocalPath(context,uri);

        if (result == null)
            return uri.ToString();

        return result;
    }

    public static string GetName(string filename)
    {
        if (filename == null) return null;
        // Keeps the text after the last slash. With no slash, LastIndexOf gives -1 and the whole
        // string is kept: a/b/c.txt gives c.txt, and c.txt stays c.txt. A trailing slash gives an
        // empty name.
        int index = filename.LastIndexOf('/');
        return filename.Substring(index + 1);
    }

    /// <summary>
    /// Document Uris are sorted by authority and all other Uris by scheme. Any case left unmatched,
    /// such as an external volume other than primary or home, ends in null.
    /// </summary>
    private static string GetLocalPath(Context context, Uri uri)
    {

            // DocumentProvider
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat &&
                DocumentsContract.IsDocumentUri(context, uri))
        {
            // LocalStorageProvider
            if (IsLocalStorageDocument(uri))
            {
                // The path is the id
                return DocumentsContract.GetDocumentId(uri);
            }
            // ExternalStorageProvider
            else if (IsExternalStorageDocument(uri))
            {
                var docId = DocumentsContract.GetDocumentId(uri);
                // Document ids here read volume:path; for example, home:notes.txt becomes the
                // public Documents directory plus /notes.txt.
                string[] split = docId.Split(":");
                var type = split[0];

                // The part after the colon is the path inside the volume: the storage root for
                // "primary" and the public Documents directory for "home".
                if ("primary".ToLowerInvariant().Equals(type?.ToLowerInvariant()))
                {
                    return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                }
                else if ("home".ToLowerInvariant().Equals(type?.ToLowerInvariant()))
                {
                    return Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments) + "/" + split[1];
                }
            }
            // DownloadsProvider
            else if (IsDownloadsDocument(uri))
            {
                var docId = DocumentsContract.GetDocumentId(uri);
                // Same raw: rule as in GetUriRealPathAboveKitkat, but this lookup tries only two
                // downloads tables before copying the file into the documents cache.
                if (docId != null && docId.StartsWith("raw:"))
                    return docId.Substring(4);


                // Android 7.0 has no "raw:" prefix. Reference: PickiT
                foreach (var contentUriPrefix in new string[] { "content://downloads/public_downloads", "content://downloads/my_downloads" })
                {
                    if (long.TryParse(docId, out var longId))
                    {
                        var contentUri = ContentUris.WithAppendedId(
                            Uri.Parse(contentUriPrefix),
                            longId);
                        try
                        {
                            string path = GetDataColumn(context, contentUri, null, null);
                            if (path != null)
                            {
                                return path;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }

                string destinationPath = GetFileName(context, uri);

                File documentCacheDir = GetDocumentCacheDir(context);
                File file = GenerateFileName(destinationPath, documentCacheDir);
                string destinationPath_ = null;
                if (file != null)
                {
                    destinationPath_ = file.AbsolutePath;
                    SaveFileFromUri(context, uri, destinationPath_);
                }

                // Null when no name could be reserved; a copy failure throws out of this method.
                return destinationPath_;
            }
            // MediaProvider
            else if (IsMediaDocument(uri))
            {
                // Media ids read type:id, and the part after the colon becomes the _id argument;
                // for example, video:7 queries the video table for row 7.
                string[] split = DocumentsContract.GetDocumentId(uri).Split(":");
                string type = split[0];

                // Other types, such as "document", are looked up in the files table, which holds
                // every media row.
                Uri basedUri = MediaStore.Files.GetContentUri("external");
                if ("image".Equals(type))
                {
                    basedUri = MediaStore.Images.Media.ExternalContentUri;
                }
                else if ("video".Equals(type))
                {
                    basedUri = MediaStore.Video.Media.ExternalContentUri;
                }
                else if ("audio".Equals(type))
                {
                    basedUri = MediaStore.Audio.Media.ExternalContentUri;
                }

                const string selection = "_id=?";
                string[] selectionArgs = new[]{ split[1] };

                return GetDataColumn(context, basedUri, selection, selectionArgs);
            }
        }
        else
        {
            // MediaStore (and general)
            if ("content".Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase))
            {
                // Return the remote address
                if (IsGooglePhotosUri(uri))
                    return uri.LastPathSegment;

                // Other content Uris are answered by their own _data column, which is null when
                // the provider returns no row.
                return GetDataColumn(context, uri, null, null);
            }
            // File
            else if ("file".Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase))
                return uri.Path;
        }
        return null;
    }

    private static bool IsFileUri(Uri uri)
    {
        bool ret = false;
        if (uri != null)
        {
            string uriSchema = uri.Scheme;
            // The scheme comparison ignores case, so FILE also counts.
            if ("file".Equals(uriSchema, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = true;
            }
        }
        return ret;
    }

    /**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is MediaProvider.
     */
    private static bool IsMediaDoc(string uriAuthority)
    {
        bool ret = false;

        if ("com.android.providers.media.documents".Equals(uriAuthority))
        {
            ret = true;
        }

        return ret;
    }

    /**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is DownloadsProvider.
     */
    private static bool IsDownloadDoc(string uriAuthority)
    {
        bool ret = false;

        if ("com.android.providers.downloads.documents".Equals(uriAuthority))
        {
            ret = true;
        }

        return ret;
    }

    /// <summary>
    /// Returns an empty string, not null, when the query yields no row or fails; exceptions are
    /// logged and swallowed. The value can still be null when the matching row's column holds null.
    /// </summary>
    private static string GetImageRealPath(ContentResolver contentResolver, Uri uri, string whereClause, string[] whereArgs = null)
    {
        string ret = "";
        ICursor cursor = null;

        try
        {
            // Query the uri with condition.
            cursor = contentResolver.Query(uri, null, whereClause, whereArgs, null);

            if (cursor != null && cursor.MoveToFirst())
            {
                // Get columns name by uri type.
                string columnName = MediaStore.Images.Media.InterfaceConsts.Data;

                if (uri == MediaStore.Images.Media.ExternalContentUri)
                {
                    columnName = MediaStore.Images.Media.InterfaceConsts.Data;
                }
                else if (uri == MediaStore.Audio.Media.ExternalContentUri)
                {
                    columnName = MediaStore.Audio.Media.InterfaceConsts.Data;
                }
                else if (uri == MediaStore.Video.Media.ExternalContentUri)
                {
                    columnName = MediaStore.Video.Media.InterfaceConsts.Data;
                }

                // Get column index.
                int imageColumnIndex = cursor.GetColumnIndex(columnName);

                // Get column value which is the uri related file local path.
                ret = cursor.GetString(imageColumnIndex);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"ALPADH {e}");
        }
        finally
        {
            cursor?.Close();
        }

        return ret;
    }

    public static File GetDocumentCacheDir(Context context)
    {
        // The folder is created on first use. If creation fails, CreateNewFile in GenerateFileName
        // throws, and that method returns null.
        File dir = new File(context.CacheDir, DOCUMENTS_DIR);
        if (!dir.Exists())
        {
            dir.Mkdirs();
        }

        return dir;
    }

    public static File GenerateFileName(string name, File directory)
    {
        // A null name gives null, which callers treat as having no copy target.
        if (name == null) return null;

        // Only the last path segment is kept, so a name like sub/a.pdf becomes a.pdf inside the
        // directory.
        name = GetName(name);

        File file = new File(directory, name);

        if (file.Exists())
        {
            string fileName = name;
            string extension = "";
            // The counter goes before the extension: if report.pdf is taken, the next names are
            // report(1).pdf, then report(2).pdf. A dot at index 0 is not an extension, so .nomedia
            // becomes .nomedia(1).
            int dotIndex = name.LastIndexOf('.');
            if (dotIndex > 0)
            {
                fileName = name.Substring(0, dotIndex);
                extension = name.Substring(dotIndex);
            }

            int index = 0;

            while (file.Exists())
            {
                index++;
                name = fileName + "(" + index + ")" + extension;
                file = new File(directory, name);
            }
        }

        try
        {
            // CreateNewFile reserves the name by creating an empty file and returns false if the
            // file has appeared in the meantime. A name that resolves outside the directory, such
            // as .., also yields null.
            if (!IsInsideDirectory(file, directory) || !file.CreateNewFile())
            {
                return null;
            }
        }
        catch (Java.IO.IOException ignored)
        {
            Console.WriteLine(ignored);
            return null;
        }

        return file;
    }

    private static bool IsInsideDirectory(File file, File directory)
    {
        // The trailing separator stops a sibling such as /cache/documents2/a from matching the
        // prefix /cache/documents. Canonical paths resolve .. and symbolic links first.
        string directoryPath = directory.CanonicalPath + File.Separator;
        return file.CanonicalPath.StartsWith(directoryPath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Exceptions other than Java.IO.IOException propagate without being logged; the finally block
    /// still tries to close both streams.
    /// </summary>
    private static void SaveFileFromUri(Context context, Uri uri, string destinationPath)
    {
        System.IO.Stream inputStream = null;
        BufferedOutputStream bos = null;
        try
        {
            inputStream = context.ContentResolver.OpenInputStream(uri);
            // OpenOrCreate does not truncate; the target from GenerateFileName starts empty, so
            // the copy becomes its whole content.
            bos = new BufferedOutputStream(new System.IO.FileStream(destinationPath, System.IO.FileMode.OpenOrCreate));
            byte[] buf = new byte[1024];
            int numTrueRead = 0;
            // Copies 1024 bytes at a time until Read returns 0 at end of stream.
            while ((numTrueRead = inputStream.Read(buf, 0, 1024)) > 0)
            {
                bos.Write(buf, 0, numTrueRead);
            }
        }
        catch (Java.IO.IOException ignored)
        {
            Console.WriteLine(ignored);
            // Rethrown so that callers do not return the path of an empty or partial copy.
            throw;
        }
        finally
        {
            try
            {
                // Errors while closing are logged and not rethrown.
                inputStream?.Close();
                bos?.Close();
            }
            catch (Java.IO.IOException ignored)
            {
                Console.WriteLine(ignored);
            }
        }
    }

    private static bool IsExternalStoreDoc(string uriAuthority)
    {
        bool ret = false;

        if ("com.android.externalstorage.documents".Equals(uriAuthority))
        {
            ret = true;
        }

        return ret;
    }

    private static bool IsContentUri(Uri uri)
    {
        bool ret = false;
        if (uri != null)
        {
            string uriSchema = uri.Scheme;
            if ("content".Equals(uriSchema, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = true;
            }
        }
        return ret;
    }

    public static bool IsGooglePhotosUri(Uri uri)
    {
        // Tests the same authority as IsGooglePhotoDoc, but takes the Uri instead of its authority
        // string.
        return "com.google.android.apps.photos.content".Equals(uri.Authority);
    }

    private static bool IsGooglePhotoDoc(string uriAuthority)
    {
        bool ret = false;

        if ("com.google.android.apps.photos.content".Equals(uriAuthority))
        {
            ret = true;
        }

        return ret;
    }

    private static bool IsGoogleDoc(string uriAuthority)
    {
        bool ret = false;

        // Both the current and the legacy docs-storage authorities count.
        if ("com.google.android.apps.docs.storage".Equals(uriAuthority)
            || "com.google.android.apps.docs.storage.legacy".Equals(uriAuthority))
        {
            ret = true;
        }

        return ret;
    }

    /// <summary>
    /// Copies Drive or Photos content into the cache directory under its display name and returns
    /// that copy's path, or null when the copy fails.
    /// </summary>
    private static string GetDriveFilePath(Uri uri, Context context)
    {

        ICursor returnCursor = null;
        File file = null;
        System.IO.Stream inputStream = null;
        FileOutputStream outputStream = null;

        try
        {
            // A null cursor or a cursor with no row makes the reads below throw, which ends in the
            // catch and returns null.
            returnCursor = context.ContentResolver.Query(uri, null, null, null, null);

            int nameIndex = returnCursor.GetColumnIndex("_display_name");
            int sizeIndex = returnCursor.GetColumnIndex("_size");
            returnCursor.MoveToFirst();
            string name = GetName(returnCursor.GetString(nameIndex));
            _ = returnCursor.GetLong(sizeIndex).ToString();

            // The copy lands in the cache root, not the documents subfolder. FileOutputStream
            // truncates an existing file of the same name, so a repeated pick overwrites the
            // earlier copy.
            file = new File(context.CacheDir, name);

            // A display name that resolves outside the cache, such as .., is rejected with an
            // IOException, which the catch turns into null.
            if (!IsInsideDirectory(file, context.CacheDir))
            {
                throw new Java.IO.IOException("Invalid file name " + name);
            }

            inputStream = context.ContentResolver.OpenInputStream(uri);
            outputStream = new FileOutputStream(file);

            int read;
            // A 1 MiB buffer is read and written until Read returns 0.
            const int maxBufferSize = 1024 * 1024;
            var buffers = new byte[maxBufferSize];
            while ((read = inputStream.Read(buffers, 0, maxBufferSize)) > 0)
            {
                outputStream.Write(buffers, 0, read);
            }

            Console.WriteLine($"File Size {file.Length()}");

            inputStream.Close();
            outputStream.Close();

            Console.WriteLine("File Path " + file.Path);
            Console.WriteLine($"File Size {file.Length()}");

        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            // No path is returned for a failed or partial copy.
            return null;
        }
        finally
        {

            returnCursor?.Close();
            // Closed here too so that a failed copy does not leak the streams.
            inputStream?.Close();
            outputStream?.Close();

        }


        // Reached only when the copy finished without an exception.
        return file.Path;
    }

}
