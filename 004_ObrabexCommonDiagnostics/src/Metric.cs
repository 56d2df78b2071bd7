/*
 * Metrics are identified by Uri alone: equality, hashing and ToString all use it, and ListMetrics
 * collects instances declared as public static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obrabex.Common.Diagnostics
{
    public abstract class Metric
    {
        public override bool Equals(object obj)
        {
            // Type takes no part in equality.
            return this == obj || string.Equals(Uri, (obj as Metric)?.Uri);
        }

        public override int GetHashCode()
        {
            return Uri.GetHashCode();
        }

        public MetricType Type { get; }

        protected Metric(string uri, MetricType type)
        {
            Uri = uri;
            Type = type;
        }

        public string Uri { get; }

        public override string ToString()
        {
            return Uri;
        }

        public static IEnumerable<T> ListMetrics<T>() where T : Metric
        {
            // Only fields declared exactly as T are returned, and their values are read lazily as
            // the sequence is enumerated.
            return typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => f.FieldType == typeof(T)).Select(f => (T)f.GetValue(null));
        }
    }
}
