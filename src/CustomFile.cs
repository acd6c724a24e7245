/*
 * Path string helpers plus a recursive file listing that walks files before subfolders, depth
 * first, and can drop ".meta" names or keep only the bare name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class CustomFile
{
    public static string GetFileNameOnly(string path)
    {
        return GetPathAfter(path, string.Empty);
    }

    /// <summary>
    /// Cuts at the first "." anywhere in the path, turns backslashes into slashes, then drops
    /// everything up to and including the last "basePath/". For example, "Assets\Data\item.json"
    /// with "Data" gives "item". With an empty base it removes through the last "/", leaving the
    /// file name.
    /// </summary>
    public static string GetPathAfter(string path, string basePath)
    {
        //get just the name of the file
        string formattedPath = path.IndexOf(".") >= 0 ? path.Remove(path.IndexOf(".")) : path;
        formattedPath = formattedPath.Replace("\\", "/");
        formattedPath = formattedPath.Remove(0, formattedPath.LastIndexOf(basePath + "/") + (basePath.Length + 1));
        return formattedPath;
    }

    private static void TryAdd(string name, List<string> names, bool includeMetaFiles, bool fileNameOnly)
    {
        // Matches ".meta" anywhere in the name, not only at the end.
        if (includeMetaFiles || !name.Contains(".meta"))
        {
            if(fileNameOnly)
            {
                names.Add(GetFileNameOnly(name));
            }
            else
            {
                names.Add(name);
            }
        }
    }

    public static void DirSearch(string sDir, List<string> names, bool includeMetaFiles = true, bool fileNameOnly = false)
    {
        // Any exception is logged and stops this level of the search. Names already added stay in
        // the list.
        try
        {
            foreach (string f in Directory.GetFiles(sDir))
            {
                TryAdd(f, names, includeMetaFiles, fileNameOnly);
            }

            foreach (string d in Directory.GetDirectories(sDir))
            {
                DirSearch(d, names, includeMetaFiles, fileNameOnly);
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
}
