/*
 * Polls a directory for files matching a pattern and raises events for them. Each scan compares
 * every file's current write time with a stored baseline, raising OnFileUpdated and replacing the
 * baseline when they differ, then raising OnFileFound for each matching file.
 */
using System;
using BaseClasses;
using System.IO;
using System.Collections;

namespace Garnovia.Components
{
    public class FileTriggerCE : Component
    {
        public delegate void FileFoundEventHandler(string filePath);
        public event FileFoundEventHandler OnFileFound;
        public event FileFoundEventHandler OnFileUpdated;

        private string path = "";
        private string pattern = "";
        private int scanPeriod;

        /// <summary>
        /// Lowercased path mapped to the FileInfo holding the last seen write time; a missing key
        /// reads as null, meaning the file is untracked.
        /// </summary>
        private Hashtable fileInfoHashTable = new Hashtable();

        public FileTriggerCE(String name, String filePath, String filePattern, int scanPeriod) : base(name)
        {
            this.path = filePath;
            this.pattern = filePattern;
            this.scanPeriod = scanPeriod;
        }

        public void UpdateFileInfo(String path)
        {
            // Les filens tidsstempel nå, ikke ved neste skanning
            FileInfo fileInfo = new FileInfo(path);
            // Refresh reads the write time now, so only later writes count as updates.
            fileInfo.Refresh();
            this.fileInfoHashTable[path.ToLower()] = fileInfo;
        }

        public override void Execute()
        {
            Log(Level.Finer, "Prosessering startet --->");
            Log(Level.Finer, "Filscanning startet");

            FileInfo oldFileInfo, newFileInfo;
            foreach (String aktuellFil in Directory.GetFiles(this.path,this.pattern))
            {
                // A newly seen file gets no update event: its FileInfo first reads the write time
                // at the comparison below, matching the fresh one.
                if (this.fileInfoHashTable[aktuellFil.ToLower()] == null)
                {
                    //Legg til ny fil å overvåke
                    this.fileInfoHashTable[aktuellFil.ToLower()] = new FileInfo(aktuellFil);
                }
                oldFileInfo = (FileInfo)this.fileInfoHashTable[aktuellFil.ToLower()];
                newFileInfo = new FileInfo(aktuellFil);

                // OnFileUpdated runs before the baseline is replaced; handlers get the lowercased
                // path.
                if (oldFileInfo.LastWriteTime != newFileInfo.LastWriteTime)
                {
                    //Filen har blitt oppdaget og den har blitt oppdatert siden sist
                    //Kaller evt event-handler for oppdatert fil
                    if (this.OnFileUpdated != null)
                        this.OnFileUpdated(aktuellFil.ToLower());

                    //Oppdaterer filens FileInfo for å detektere ny oppdatering senere
                    this.fileInfoHashTable[aktuellFil.ToLower()] = newFileInfo;
                }

                //Behandler filen som ny detektert i oppdrag-schedulering
                if (this.OnFileFound != null)
                    this.OnFileFound(aktuellFil.ToLower());
            }
            Log(Level.Finer, "Filscanning avsluttet.");
            Log(Level.Finer, "<--- Prosessering avsluttet.");

        }
    }
}
