/*
 * Groups general helpers: folder paths beside the executable, comma-separated saving and loading
 * of two-dimensional double arrays, a grayscale bitmap copy, an XML settings store, and conversion
 * between scan-mode letters and flags. Settings reloads its file before every lookup or change and
 * saves it after each change, so the file on disk is the state that instances share.
 */
using Emgu.CV;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Emgu.CV.Structure;
using System.Numerics;
using System.Xml;
using RoboticManipulatorTracking;

public static class Tools
{
    /// <summary>
    /// Directory of the running executable, taken as everything before the last directory
    /// separator.
    /// </summary>
    public static string ExePath
    {
        get
        {
            return Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));
        }
    }


    public static string DataPath
    {
        get
        {
            return Path.Combine(ExePath, "data");
        }
    }

    /// <summary>
    /// Writes one line per row, with every value followed by a comma in invariant culture, so
    /// [[1.5, 2]] becomes "1.5,2,"; LoadFromFile strips that trailing comma.
    /// </summary>
    public static void SaveToFile(this double[,] array, string filepath)
    {
        StreamWriter file = new StreamWriter(filepath);
        for (int i = 0; i < array.GetLength(0); i++)
        {
            for (int j = 0; j < array.GetLength(1); j++)
            {
                file.Write(array[i, j].ToString(CultureInfo.InvariantCulture) + ",");
            }
            file.WriteLine();
        }
        file.Close();
    }
    /// <summary>
    /// Fills an existing array row by row without resizing it. A file larger than the array throws
    /// IndexOutOfRangeException, cells the file does not reach keep their values, and a blank line
    /// throws FormatException from double.Parse. The finally block closes the reader on any
    /// failure.
    /// </summary>
    public static void LoadFromFile(this double[,] array, string filepath)
    {
        StreamReader file = new StreamReader(filepath);
        int row = 0;
        try
        {
            while (file.Peek() >= 0)
            {
                string[] line = file.ReadLine().TrimEnd(',').Split(',');
                for (int j = 0; j < line.Length; j++)
                {
                    array[row, j] = double.Parse(line[j], CultureInfo.InvariantCulture);
                }
                row++;
            }
        }
        finally
        {
            file.Close();
        }
    }

    /// <summary>
    /// The in-memory JPEG round trip yields a same-sized bitmap, and the disabled-look rendering of
    /// img is painted over it. The temporary stream, image and Graphics are disposed here, while
    /// the returned bitmap belongs to the caller.
    /// </summary>
    public static Bitmap GetGrayscale(this Bitmap img)
    {
        var i = new MemoryStream();
        img.Save(i, System.Drawing.Imaging.ImageFormat.Jpeg);
        Image orig = Image.FromStream(i);
        Bitmap thumb = new Bitmap(orig);
        Graphics g = Graphics.FromImage(thumb);

        ControlPaint.DrawImageDisabled(g, img, 0, 0, Color.Transparent);
        g.Dispose();
        orig.Dispose();
        i.Dispose();
        return thumb;
    }

    private const double EPSILON = 1e-15;
    public class Settings
    {
        private XmlDocument _xmlDoc;
        private XmlNode _settingsNode;
        private string _path;

        public Settings(string path)
        {
            _path = path;
            //nacte nastaveni z path
            LoadConfig(path);
        }

        public void LoadConfig(string path)
        {
            //nacte nastaveni z path
            _xmlDoc = null;
            _xmlDoc = new XmlDocument();
            _xmlDoc.Load(path);
            // Only the first appSettings element in the document is used, and new entries are
            // appended under it.
            _settingsNode = _xmlDoc.SelectSingleNode("//appSettings");
        }
        public void Reload()
        {
            LoadConfig(_path);
        }

        //vlastnost readonly vraci cestu k nacitanemu souboru kvuli konfiguracnim oknum
        public string Path
        {
            get { return _path; }
        }

        //vyhleda node add s klicem key bez skladani dotazu z hodnoty klice
        private XmlNode FindNode(string key)
        {
            // "//add" is an absolute XPath, so add elements anywhere in the document are searched,
            // not only those under _settingsNode; the first with a matching key attribute wins.
            foreach (XmlNode candidate in _settingsNode.SelectNodes("//add"))
            {
                XmlAttribute keyAttribute = candidate.Attributes?["key"];
                if (keyAttribute != null && keyAttribute.Value == (key ?? ""))
                {
                    return candidate;
                }
            }
            return null;
        }

        //indexer nastavi/vrati hodnotu odpovidajici klici. Pokud neexistuje, vraci se prazdny retezec.
        public string this[string s]
        {
            // Reloading first means edits made through another instance or by hand are seen; a
            // missing key gives an empty string.
            get
            {
                LoadConfig(_path);
                XmlNode node = FindNode(s);
                return node != null ? node.Attributes["value"].Value : "";
            }
            set
            {
                // Reloading before editing means the save writes the current file contents plus
                // this one change, not a stale copy.
                LoadConfig(_path);
                XmlNode node = FindNode(s);    //hled node s klici s
                if (node == null)                   //node s klici s nenalezen
                {
                    // A missing key gets a new add element with key and value attributes under
                    // _settingsNode.
                    node = _xmlDoc.CreateElement("add");  //vytvoreni noveho uzlu add 
                    _settingsNode.AppendChild(node);	  //node je potomek _settingsNode //<add key="">  </add>
                    XmlAttribute a = _xmlDoc.CreateAttribute("key"); //<add key="s">  </add>
                    a.Value = s;
                    node.Attributes.Append(a);
                    a = _xmlDoc.CreateAttribute("value"); 
                    node.Attributes.Append(a);      
                }
                node.Attributes["value"].Value = value; //value je klicove slovo - vrati hodnotu <add key="s" value="value"> |nema pod sebou zadne potomky > ukonci
                // Every assignment writes the whole document to disk at once.
                _xmlDoc.Save(_path); 

            }
        }

    }
}

public static class RoScanTools
{
    [Flags]
    public enum ScanModes
    {
        NONE=0,
        MODEL=1,
        COLOR=2,
        THERMO=4
    }
    /// <summary>
    /// Parses letters case-insensitively. "N" alone means NONE; L, C and T add MODEL, COLOR and
    /// THERMO; repeats are harmless; any other character makes the result null. So "lt" gives MODEL
    /// | THERMO, while "LX" gives null.
    /// </summary>
    public static ScanModes? ToScanModes(this string str)
    {
        ScanModes res = ScanModes.NONE;
        if (str.ToUpperInvariant() == "N")
        {
            return res;
        }

        foreach (var ch in str.ToUpperInvariant())
        {
            switch (ch)
            {
                case 'L':
                    res = res | ScanModes.MODEL;
                    break;
                case 'C':
                    res = res | ScanModes.COLOR;
                    break;
                case 'T':
                    res = res | ScanModes.THERMO;
                    break;
                default:
                    return null;
            }
        }

        return res;
    }

    /// <summary>
    /// Emits letters in L, C, T order, so MODEL | THERMO gives "LT", which ToScanModes parses back
    /// to the same value.
    /// </summary>
    public static string ToStringInvariant(this ScanModes scanmode)
    {
        if (scanmode==ScanModes.NONE)
        {
            return "N";
        }

        string res = string.Empty;
        if (scanmode.HasFlag(ScanModes.MODEL))
            res += "L";
        if (scanmode.HasFlag(ScanModes.COLOR))
            res += "C";
        if (scanmode.HasFlag(ScanModes.THERMO))
            res += "T";

        return res;
    }

}
