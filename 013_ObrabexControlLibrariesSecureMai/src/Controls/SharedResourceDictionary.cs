using System;
using System.Collections.Generic;
using System.Windows;

namespace Obrabex.ControlLibraries.SecureMail.Controls
{
    /// <summary>
    /// A resource dictionary that loads each Source once and shares it with every later user of the same Source.
    /// </summary>
    public class SharedResourceDictionary : ResourceDictionary
    {
        private static readonly Dictionary<Uri, ResourceDictionary> Loaded = new Dictionary<Uri, ResourceDictionary>();
        private Uri _source;

        public new Uri Source
        {
            get => _source;
            set
            {
                _source = value;
                if (Loaded.TryGetValue(value, out var loaded))
                {
                    MergedDictionaries.Add(loaded);
                    return;
                }
                base.Source = value;
                Loaded[value] = this;
            }
        }
    }
}
