using System.IO;

// Writes the fields of a catalog item, one "name": value line each, as CarMakeAndModel.ExportToPlayfab lays them out.
public static class StreamWriterExtensions
{
    public static void WriteJSONString(this StreamWriter sr, string name, string value)
    {
        sr.WriteLine("\t\t\t\"" + name + "\": \"" + value + "\",");
    }

    public static void WriteJSONInt(this StreamWriter sr, string name, int value)
    {
        sr.WriteLine("\t\t\t\"" + name + "\": " + value + ",");
    }

    public static void WriteJSONBool(this StreamWriter sr, string name, bool value)
    {
        sr.WriteLine("\t\t\t\"" + name + "\": " + (value ? "true" : "false") + ",");
    }

    public static void WriteJSONNull(this StreamWriter sr, string name)
    {
        sr.WriteLine("\t\t\t\"" + name + "\": null,");
    }
}
