using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Threading;
using System.Web;
using System.Windows.Forms;

using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Util
{
  internal class HTMLExporter
  {
    /// <summary>
    /// Callback, called when the export has finished.
    /// </summary>
    public delegate void HtmlExportDoneDelegate(bool successful);
    //** Variablen ****************************		
    private HtmlExportDoneDelegate doneDel;
    private OperationAbort Cancel = new OperationAbort();
    private PhotoCollection Photos; //kopie des Albums
    private bool ExpDesc;			// ob Descriptions exportiert werden sollen		
    private IProgressUpdate ProgUpdate;

    //** Sprache ******************************		
    private string LsCopy;
    private string LsThumb;
    private string LsHTML;
    private string LsPrev;
    private string LsNext;
    private string LsThumbs;
    private string LsVPO;
    private string LsDesc;
    private string LsOverwrite;
    private string LsResize;

    // HTML Exporteinstellungen
    private string URL = "http://photoalbum.example";
    private string DestPath;
    private string MainAlbumName;
    private Color BgColor;
    private Color TextColor;

    private int MaxWidth;
    private int MaxHeight;
    private int Quality;
    private System.Drawing.Drawing2D.InterpolationMode IntMode;
    private bool DoResize;
    private bool DoDiffQSave;

    /// <summary>
    /// Constructor creates a local copy of photos to export and assigns it to photos.
    /// </summary>
    public HTMLExporter(PhotoCollection photos, bool exportDescription, string language, IProgressUpdate progUpdate, HtmlExportDoneDelegate dDel)
    {
      // Works on a clone so that rewriting Path and Thumbnail during export leaves the caller's
      // album unchanged.
      Photos = (PhotoCollection)(photos.Clone());
      ExpDesc = exportDescription;

      Cancel.Value = false;
      doneDel = dDel;

      LoadStrings(language);

      ProgUpdate = progUpdate;
      // CancelProcess only sets a flag. Each loop checks it after finishing the current photo, so
      // cancelling stops at the next photo boundary rather than mid-file.
      ProgUpdate.CancelProcess += new CancelProcessDelegate(CancelProcess);
    }

    /// <summary>
    /// The progress captions use the default resource lookup, while page texts come from the chosen
    /// export language. The language reader is released once the page texts have been read.
    /// </summary>
    private void LoadStrings(string language)
    {
      LsCopy = VpoResourceManager.GetString("CopyingPhotos");
      LsThumb = VpoResourceManager.GetString("ProgThumbs");
      LsHTML = VpoResourceManager.GetString("HTML");
      LsOverwrite = VpoResourceManager.GetString("HTMLOverwrite");
      LsResize = VpoResourceManager.GetString("Resizing");

      ResourceManager langReader = VpoResourceManager.CreateLangReader(language);
      LsNext = VpoResourceManager.GetString(langReader, "Next");
      LsPrev = VpoResourceManager.GetString(langReader, "Prev");
      LsThumbs = VpoResourceManager.GetString(langReader, "Thumbs");
      LsVPO = VpoResourceManager.GetString(langReader, "VPO");
      LsDesc = VpoResourceManager.GetString(langReader, "Desc");
      VpoResourceManager.ReleaseResoureManager(langReader);
    }

    /// <summary>
    /// Kopiert alle Fotos in den Ordner destPath/Img und erstellt die Thumbnails im Okrdner destPath/Thumbs
    /// Starten des Exports der jeweiligen Fotos
    /// </summary>
    public void Export(string destPath, string mainAlbumName, Color bgColor, Color textColor)
    {
      // This overload copies the photos unchanged. The flags decide which branch the worker thread
      // takes.
      DestPath = destPath;
      MainAlbumName = mainAlbumName;
      BgColor = bgColor;
      TextColor = textColor;
      DoResize = false;
      DoDiffQSave = false;

      // Fortschrittauzeige
      ProgUpdate.ShowProgressDialog();

      // Ausführung des Exports im Thread
      Thread htmlexport = new Thread(new ThreadStart(Export));
      // The work runs on a background thread, so the MessageBox overwrite prompts are shown from
      // that thread, not from the UI thread.
      htmlexport.Start();
    }

    /// <summary>
    /// This overload resizes the photos to fit width and height at the given quality and
    /// interpolation. Only this overload sets MaxWidth, MaxHeight and IntMode.
    /// </summary>
    public void Export(string destPath, string mainAlbumName, Color bgColor, Color textColor, int width, int height, int quality, System.Drawing.Drawing2D.InterpolationMode intMode)
    {
      DestPath = destPath;
      MainAlbumName = mainAlbumName;
      BgColor = bgColor;
      TextColor = textColor;
      MaxWidth = width;
      MaxHeight = height;
      Quality = quality;
      IntMode = intMode;
      DoResize = true;
      DoDiffQSave = false;

      // Fortschrittauzeige
      ProgUpdate.ShowProgressDialog();

      // Ausführung des Exports im Thread
      Thread htmlexport = new Thread(new ThreadStart(Export));						
      htmlexport.Start();
    }

    /// <summary>
    /// This overload re-saves the photos as JPEG at the given quality without resizing.
    /// </summary>
    public void Export(string destPath, string mainAlbumName, Color bgColor, Color textColor, int quality)
    {
      DestPath = destPath;
      MainAlbumName = mainAlbumName;
      BgColor = bgColor;
      TextColor = textColor;
      Quality = quality;
      DoDiffQSave = true;
      DoResize = false;

      // Fortschrittsanzeige
      ProgUpdate.ShowProgressDialog();

      // Ausfürung des Exports im Thread
      Thread htmlexport = new Thread(new ThreadStart(Export));						
      htmlexport.Start();
    }

    /// <summary>
    /// Runs on the worker thread started by the public Export overloads. The steps must stay in
    /// this order: the copy, resize or re-save step rewrites each Path and Thumbnail to the
    /// destination, and CreateThumbs and WriteHTML read those rewritten values.
    /// </summary>
    private void Export()
    {
      try
      {
      // Prüfen ob Stammpfad existiert
      if(!Directory.Exists(DestPath))
      { Directory.CreateDirectory(DestPath); }

      // Ausführung
      if((!DoResize)&&(!DoDiffQSave)&&(!Cancel.Value))
      {
        ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsCopy);
        CopyPhotos(DestPath);
      }
      else if((DoResize)&&(!Cancel.Value))
      {
        // The resize and re-save paths share the same progress caption.
        ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsResize);
        Resize(DestPath,MaxWidth,MaxHeight,Quality,IntMode);
      }
      else if((DoDiffQSave)&&(!Cancel.Value))
      {
        ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsResize);
        DiffQSave(DestPath,Quality);
      }

      if(!Cancel.Value)
      {
        ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsThumb);
        CreateThumbs(DestPath);
      }
      if(!Cancel.Value)
      {
        ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsHTML);
        WriteHTML(DestPath,MainAlbumName,BgColor,TextColor);
      }
      }
      catch(Exception ex)
      {
        // A failure, such as a missing or damaged photo or an unwritable destination, is reported
        // and ends the export as a cancel does, so the callback does not report success.
        MessageBox.Show(ex.Message);
        Cancel.Value = true;
      }

      // Fortschrittanzeige schließen
      ProgUpdate.BeginInvokeProcessFinished();
            
      // Callback aufrufen
      doneDel.Invoke(!Cancel.Value);
      // Resets the flag after the callback so a later export on the same instance does not stop at
      // once.
      Cancel.Value = false;
    }

    /// <summary>
    /// Kopiert die Fotos in die Unterordner
    /// Img/~
    /// </summary>
    private void CopyPhotos(string destPath)
    {
      // Prüfen ob Unterordner existieren
      if(!Directory.Exists(destPath+Path.DirectorySeparatorChar+"Img"))
      { Directory.CreateDirectory(destPath+Path.DirectorySeparatorChar+"Img"); }

      // Variablen
      FileInfo fi;
      string newPath;
      int count = 0;

      // Kopieren
      foreach(Photo.Photo p in Photos)
      {
        // Dateinamen ermitteln
        fi = new FileInfo(p.Path);
        // Only the file name is kept, so two photos from different folders with the same name map
        // to the same Img file. The second one then triggers the overwrite prompt.
        newPath = destPath+Path.DirectorySeparatorChar+"Img"+Path.DirectorySeparatorChar+fi.Name;

        // Prüfen, ob bereits vorhanden
        if(File.Exists(newPath))
        {
          // overwrite Dialog
          if(MessageBox.Show(LsOverwrite, fi.Name,
              MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
          {
            fi.CopyTo(newPath, true);
          }
        }
        else // kopieren
        {
          fi.CopyTo(newPath);
        }

        // neuen Pfad in Photo setzen
        p.Path = newPath;
        // Thumbnail paths are named "th_" plus the photo's file name in the Thumbs folder.
        // WriteMainAlbum and WritePhoto build the same relative names, so all three places must
        // change together. For example, "a.jpg" gets "Thumbs/th_a.jpg".
        p.Thumbnail = destPath+Path.DirectorySeparatorChar+"Thumbs"+Path.DirectorySeparatorChar+"th_"+fi.Name;

        //Abbruch prüfen
        if(Cancel.Value) return;

        // Progress is reported only after the cancel check, so a cancelled step never reports its
        // last photo.
        ProgUpdate.BeginInvokeProgressUpdate(++count);
      }
    }

    /// <summary>
    /// Resize alle Photos und speichert die Ergebnisse in den Unterordner
    /// Img/~
    /// </summary>
    private void Resize(string destPath, int width, int height, int quality, System.Drawing.Drawing2D.InterpolationMode intMode)
    {
      // Prüfen ob Unterordner existieren
      if(!Directory.Exists(destPath+Path.DirectorySeparatorChar+"Img"))
      { Directory.CreateDirectory(destPath+Path.DirectorySeparatorChar+"Img"); }

      //** Resize ***************		
      int count = 0;
      FileInfo fi;
      string destFile;
      Resizer ri = new Resizer();

      // Ordner enthält nichtvorhandene Dateien > Resizen
      foreach(Photo.Photo p in Photos)
      {
        fi = new FileInfo(p.Path);
        destFile = destPath+Path.DirectorySeparatorChar+"Img"+Path.DirectorySeparatorChar+fi.Name;

        // Prüfen, ob bereits vorhanden
        if(File.Exists(destFile))
        {
          // nachfragen
          if(MessageBox.Show(LsOverwrite, fi.Name,
              MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
          {
            // The existing file is kept when the user answers No, and p.Path still points at it
            // below.
            ri.Resize(p.Path,destFile,width,height,quality,intMode);
          }
        }
        else // resizen
        {
          ri.Resize(p.Path,destFile,width,height,quality,intMode);
        }

        // neuen Pfad in Photo setzen
        p.Path = destFile;
        p.Thumbnail = destPath+Path.DirectorySeparatorChar+"Thumbs"+Path.DirectorySeparatorChar+"th_"+fi.Name;

        //Abbruch prüfen
        if(Cancel.Value) return;

        ProgUpdate.BeginInvokeProgressUpdate(++count);
      }
    }


    /// <summary>
    /// Saves all photos with given ImageQuality
    /// </summary>
    private void DiffQSave(string destPath, int quality)
    {
      // Prüfen ob Unterordner existieren
      if(!Directory.Exists(destPath+Path.DirectorySeparatorChar+"Img"))
      { Directory.CreateDirectory(destPath+Path.DirectorySeparatorChar+"Img"); }

      //** Speichern ***************		
      int count = 0;
      FileInfo fi;
      string destFile;
      JpegSaver js = new JpegSaver();
      bool save;

      foreach(Photo.Photo p in Photos)
      {
        fi = new FileInfo(p.Path);
        destFile = destPath+Path.DirectorySeparatorChar+"Img"+Path.DirectorySeparatorChar+fi.Name;

        // Prüfen, ob bereits vorhanden
        if(File.Exists(destFile))
        {
          // nachfragen
          if(MessageBox.Show(LsOverwrite, fi.Name,
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
          {
            save = true;
          }
          else
          {
            save = false;
          }
        }
        else // speichern
        {
          save = true;
        }

        if(save)
        {
          // Re-encoding goes through a Bitmap copy, and both images are disposed right away so the
          // source file is not held open during the rest of the loop.
          Image img = Image.FromFile(p.Path);
          Bitmap bmp = new Bitmap(img);
          js.SaveJpeg(destFile,bmp,quality);
          bmp.Dispose();
          img.Dispose();
        }

        // neuen Pfad in Photo setzen
        p.Path = destFile;
        p.Thumbnail = destPath+Path.DirectorySeparatorChar+"Thumbs"+Path.DirectorySeparatorChar+"th_"+fi.Name;

        //Abbruch prüfen
        if(Cancel.Value) return;

        ProgUpdate.BeginInvokeProgressUpdate(++count);
      }
    }

    /// <summary>
    /// Erstellt die Thumbnails für das aktuelle Photo in den Unterordner
    /// Thumbs/~
    /// </summary>
    private void CreateThumbs(string destPath)
    {
      // Prüfen ob Unterordner existieren
      if(!Directory.Exists(destPath+Path.DirectorySeparatorChar+"Thumbs"))
      { Directory.CreateDirectory(destPath+Path.DirectorySeparatorChar+"Thumbs"); }

      // Variablen zum Exportieren
      int count = 0;
      Resizer ri = new Resizer();

      // Ordner enthält bereits kopierte Dateien
      foreach(Photo.Photo p in Photos)
      {
        // Prüfen, ob bereits vorhanden
        if(File.Exists(p.Thumbnail))
        {
          // nachfragen
          if(MessageBox.Show(LsOverwrite, p.Thumbnail,
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
          {
            // Resizen und ohne Rahmen speichern
            ri.CreateThumbnailWoBorders(p.Path, p.Thumbnail);
          }
        }
        else // resizen
        {
          // Resizen und ohne Rahmen speichern
          ri.CreateThumbnailWoBorders(p.Path, p.Thumbnail);
        }

        //Abbruch prüfen
        if(Cancel.Value) return;

        ProgUpdate.BeginInvokeProgressUpdate(++count);
      }
    }

    /// <summary>
    /// Erstellt die HTML Seiten (je eine für ein Photo)
    /// </summary>
    private void WriteHTML(string destPath, string mAlbName, Color bgColor, Color textColor)
    {
      //HTML Hauptseite erstellen
      WriteMainAlbum(destPath,mAlbName,bgColor,textColor);

      //** Variablen ***************		
      FileInfo fi;
      string path; // pfad der Html Seite
      string prev; // vorhergehende Html Objekt
      string next; // nächstes Html Objekt
      int count = 0;

      foreach(Photo.Photo p in Photos)
      {
        // Next-, Prev. Link holen
        if(count == 0) //erstes Element
        {
          prev = "";
        }
        else
        {
          fi = new FileInfo(Photos[count-1].Path);
          prev = (fi.Name+".htm");
        }
        // With a single photo, count is both 0 and Count-1, so that page has neither link.
        if(count == Photos.Count-1) // letztes Element
        {
          next = "";
        }
        else
        {
          fi = new FileInfo(Photos[count+1].Path);
          next = (fi.Name+".htm");
        }

        // Photo HTML erstellen bzw. überschreiben
        fi = new FileInfo(p.Path);					
        // Each photo page is written in the export root, next to the index, so the relative "Img/"
        // and "Thumbs/" paths resolve from there.
        path = destPath+Path.DirectorySeparatorChar+fi.Name+".htm";

        if(File.Exists(path))
        {
          //Prüfen ob überschrieben werden soll
          if(MessageBox.Show(LsOverwrite, fi.Name+".htm",
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
          {
            WritePhoto(path, prev, next, mAlbName, bgColor, textColor, 
              "Img/"+fi.Name, "Thumbs/th_"+fi.Name, p.Title, p.Description);
          }
        }
        else
        {
          // direkt schreiben
          WritePhoto(path, prev, next, mAlbName, bgColor, textColor, 
            "Img/"+fi.Name, "Thumbs/th_"+fi.Name, p.Title, p.Description);
        }

        //Abbruch prüfen
        if(Cancel.Value) return;

        ProgUpdate.BeginInvokeProgressUpdate(++count);
      }
    }

    private void WritePhoto(string path, string prev, string next, string mAlbum, Color bgColor, Color textColor, string photo, string thumb, string name, string desc)
    {
      // HTML Seite vorfertigen
      string content = "<html><head><title>"+HttpUtility.HtmlEncode(name)+
        "</title><style>body {font-family:Verdana; font-color:"+ColorTranslator.ToHtml(textColor)+";}</style></head>";

      // Titelzeile, Previous und Next-Link
      content += "\n<body bgcolor=\""+ColorTranslator.ToHtml(bgColor)+"\"><font color=\""+ColorTranslator.ToHtml(textColor)+"\"><center><h3>"+
        HttpUtility.HtmlEncode(name)+"</h3>";
      content += "<table width=100%><tr><td align=left>";
      if(prev != "")
      { content += "<h4><a href=\""+prev+"\">"+HttpUtility.HtmlEncode(LsPrev)+"</a></h4>"; }
      content += "</td><td align=center></td><td align=right>";
      if(next != "")
      { content += "<h4><a href=\""+next+"\">"+HttpUtility.HtmlEncode(LsNext)+"</a></h4>"; }
      content += "</td></tr></table><br><img src=\""+photo+"\">";

      // Description
      if(ExpDesc)
      { content += "<p align=left><b>"+LsDesc+"</b><br>"+HttpUtility.HtmlEncode(desc)+"</p>"; }

      // Abschlusszeilen
      content += "<br><a href=\""+mAlbum+"\">"+HttpUtility.HtmlEncode(LsThumbs)+"</a>";
      content += "<br><br>\n<h4><small><a href=\""+URL+"\">"+HttpUtility.HtmlEncode(LsVPO)+"</a></h4></center></font></body></html>";

      // schreiben	
      StreamWriter sw = new StreamWriter(path, false);
      sw.Write(content);
      sw.Close();
    }

    private void WriteMainAlbum(string destPath, string mAlbName, Color bgColor, Color textColor)
    {
      //** HTML Indexdatei ************
      bool save;
      if(File.Exists(destPath+Path.DirectorySeparatorChar+mAlbName))
      {
        // overwrite Dialog
        if(MessageBox.Show(LsOverwrite, mAlbName,
          MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
        {
          save = true;
        }
        else
        {
          save = false;
        }
      }
      else
      {
        // direkt schreiben
        save = true;
      }

      if(save == true)
      {
        // HTML Seite vorfertigen
        string content = "<html><head><title>Virtual Photo Organizer HTML Album</title>"+
          "<style>body {font-family:Verdana; font-color:"+ColorTranslator.ToHtml(textColor)+";}</style></head>";

        // Titelzeile für Mainalbum, tabellen Tag
        content += "\n<body bgcolor=\""+ColorTranslator.ToHtml(bgColor)+"\"><font color=\""+ColorTranslator.ToHtml(textColor)+"\"><center><h3>"+
          "Virtual Photo Organizer HTML Album</h3>";		
        content += "\n<table>\n<tr>";

        // Links & Thumbnails
        int tdcount = 0;
        foreach(Photo.Photo p in Photos)
        {
          // Prüfen ob der 5. Eintrag einer Zeile erreicht wurde
          if(((tdcount%5 == 0)&&(tdcount != 0)))
          {
            content += "</tr><tr>";
          }

          // HTML Tag für aktuelles Photo
          FileInfo fi = new FileInfo(p.Path);
          // The link target and thumbnail name must match the page and thumbnail names produced in
          // WriteHTML and the copy steps.
          content += "<td align=center valign=bottom><a href=\""+fi.Name+".htm\"><img src=\"Thumbs/th_"+
            fi.Name+"\"><div style=\"text-align: center\">"+HttpUtility.HtmlEncode(p.Title)+"</div></a></td>";
          tdcount++;
        }

        // Abschlussformatierung
        content += "</tr></table><br><br>\n<h4><small><a href=\""+URL+"\">"+HttpUtility.HtmlEncode(LsVPO)+"</a></h4></font></center></body></html>";

        // schreiben	
        StreamWriter swriter = new StreamWriter(destPath+Path.DirectorySeparatorChar+mAlbName, false);
        swriter.Write(content);
        swriter.Close();
      }
    }

    /// <summary>
    /// This is raised through IProgressUpdate. The cancel request is only observed between photos.
    /// </summary>
    private void CancelProcess()
    {
      Cancel.Value = true;
    }
  }
}
