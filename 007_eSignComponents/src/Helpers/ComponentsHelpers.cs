/*
 * Builds a file dialog filter string from the system's GDI+ image encoders: an "All Images" entry
 * joining every encoder's extensions, one entry per encoder, then "All Files". The out index
 * chooses the entry to preselect, matched by the encoder's format description.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace eSign.Components.Helpers
{
    internal static class ComponentsHelpers
    {
        public static string GetImageFilter(string ext, out int index)
        {
            StringBuilder filterImg = new StringBuilder();
            String separator = "";

            System.Drawing.Imaging.ImageCodecInfo[] info = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            Dictionary<string, string> filters = new Dictionary<string, string>();

            // Entries are counted from 2 because entry 1 is "All Images", so a match on the third
            // encoder gives 4.
            int i = 2;
            // Index stays -1 when nothing matches; a null ext or "*img" gives 0.
            index = -1;
            if (ext == null) index = 0;
            else
            {
                ext = ext.ToLower();
            }
            if (ext == "*img") index = 0;
            foreach (var codec in info)
            {
                filterImg.Append(separator);
                filterImg.Append(codec.FilenameExtension);
                separator = ";";
                // Add throws if two encoders give the same description and extension text.
                filters.Add($"{codec.FormatDescription} Files: ({codec.FilenameExtension})", codec.FilenameExtension);
                if (index < 0)
                {
                    if ((codec.FormatDescription ?? "").ToLower() == ext)
                    {
                        index = i;
                    }
                    i++;
                }
            }
            var filterBuilder = new StringBuilder();
            if (filterImg.Length > 0)
            {
                filterBuilder.AppendFormat("{0}|{1}", "All Images", filterImg.ToString());
            }
            filters.Add("All Files", "*.*");
            foreach (var entry in filters)
            {
                filterBuilder.AppendFormat("|{0}|{1}", entry.Key, entry.Value);
            }
            if (index < 0 && ext=="*")
            {
                index = filters.Count+2;
            }
            return filterBuilder.ToString();
        }
    }
}
