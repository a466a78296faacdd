/*
 * Writes text to a file, logging and then rethrowing any exception, and builds the path of a text
 * file named by DataFileName in the project's Resources folder.
 */
using System;
using UnityEngine;
using System.IO;

public static class FileHelpers
{
    public static string DataFileName = "GameData";

    public static void WriteToFile(string filePath, string text)
    {
        try
        {
            File.WriteAllText(filePath, text);
        }
        catch (Exception e)
        {
            TORBENIADebug.Log(String.Format("Error writing file: {0}", e));
            throw;
        }
    }

    public static string GetTextFilePath()
    {
        // With the default name this is Application.dataPath followed by
        // "/Resources/GameData.txt".
        return String.Format("{0}/Resources/{1}.txt", Application.dataPath, DataFileName);
    }
}
