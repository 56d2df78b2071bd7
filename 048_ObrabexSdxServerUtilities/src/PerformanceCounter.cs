using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Helper methods for <see cref="PerfCounter"/>.
    /// </summary>
    public static class PerfCounterHelper
    {
        /// <summary>
        /// Initializes performance counters in a collection.
        /// </summary>
        /// <param name="categoryName">Performance counter category to initialize counters for.</param>
        /// <param name="counters">Counters to initialize.</param>
        /// <returns>True if at least one counter was initialized.</returns>
        public static bool Init(string categoryName, IEnumerable<PerfCounter> counters)
        {
            bool hasAny = false;

            // When the category is not registered, no counter is initialized and false is
            // returned, leaving counters disabled rather than throwing.
            if (PerformanceCounterCategory.Exists(categoryName))
            {
                // Every counter is tried even after one succeeds, so a single failure does not
                // stop the rest.
                foreach (PerfCounter counter in counters)
                {
                    if (counter.Init(categoryName))
                    {
                        hasAny = true;
                    }
                }
            }

            return hasAny;
        }

        public static void RegisterCategory(PerformanceCounterCategoryType categoryType, string categoryName, string categoryHelp, IEnumerable<PerfCounter> counters)
        {
            // An existing category is deleted and recreated, because counters cannot be added to a
            // registered category; its previous counter definitions are lost.
            if (PerformanceCounterCategory.Exists(categoryName))
            {
                PerformanceCounterCategory.Delete(categoryName);
            }

            CounterCreationDataCollection createdData = new CounterCreationDataCollection();

            // Counter names and types come from the counters themselves, so the same collection
            // should be used later with Init.
            foreach (var counter in counters)
            {
                createdData.Add(new CounterCreationData(counter.CounterName, counter.CounterHelp, counter.CounterType));
            }

            // Creating or deleting a category normally needs administrative rights, so this suits
            // installation time rather than normal running.
            PerformanceCounterCategory.Create(categoryName, categoryHelp, categoryType, createdData);
        }

        public static void UnregisterCategory(string categoryName)
        {
            if (PerformanceCounterCategory.Exists(categoryName))
            {
                PerformanceCounterCategory.Delete(categoryName);
            }
        }

        /// <summary>
        /// Closes all performance counters in a collection so that they can be initialized again.
        /// </summary>
        /// <param name="counters">Counters to close.</param>
        public static void CloseAll(IEnumerable<PerfCounter> counters)
        {
            foreach (var _Counter in counters)
            {
                _Counter.Close();
            }
        }
    }

    /// <summary>
    /// Groups a set of performance counters to act together with the same counter value.
    /// </summary>
    public class PerfCounterGroup : IEnumerable<PerfCounter>
    {
        /// <summary>
        /// Performance counters in this group.
        /// </summary>
        private readonly PerfCounter[] _data;

        /// <summary>
        /// Constructs a group of performance counters that act on the same counter value.
        /// </summary>
        /// <param name="data">Performance counters in the group.</param>
        public PerfCounterGroup(params PerfCounter[] data)
        {
            // Null members are rejected up front so the loops below can call each counter without
            // null checks.
            foreach (PerfCounter counter in data)
            {
                Trace.Assert(counter != null);
            }

            _data = data;
        }

        /// <summary>
        /// True if any performance counter in this group should be updated.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // Stops at the first enabled counter; an empty group reports false.
                foreach (PerfCounter counter in _data)
                {
                    if (counter.IsEnabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Increments all performance counters without an argument.
        /// </summary>
        /// <returns>Value of the first performance counter after increment.</returns>
        public long Increment()
        {
            // Only the first counter's result is kept, but every counter is still updated.
            long? value = null;

            foreach (PerfCounter counter in _data)
            {
                long newValue = counter.Increment();

                if (value == null)
                {
                    value = newValue;
                }
            }

            // An empty group returns 0, since no value was recorded.
            return value.GetValueOrDefault();
        }

        /// <summary>
        /// Increments all performance counters by an argument.
        /// </summary>
        /// <param name="value">Value to increment by.</param>
        /// <returns>Value of the first performance counter after increment.</returns>
        public long IncrementBy(long value)
        {
            // The parameter is the increment amount, so the first result is tracked in a separate
            // variable.
            long? firstValue = null;

            foreach (PerfCounter counter in _data)
            {
                long firstValueCandidate = counter.IncrementBy(value);

                if (firstValue == null)
                {
                    firstValue = firstValueCandidate;
                }
            }

            // An empty group returns 0.
            return firstValue.GetValueOrDefault();
        }

        /// <summary>
        /// Decrements all performance counters without an argument.
        /// </summary>
        /// <returns>Value of the first performance counter after decrement.</returns>
        public long Decrement()
        {
            long? firstValue = null;

            foreach (PerfCounter counter in _data)
            {
                long newValue = counter.Decrement();

                if (firstValue == null)
                {
                    firstValue = newValue;
                }
            }

            // An empty group returns 0.
            return firstValue.GetValueOrDefault();
        }

        public IEnumerator<PerfCounter> GetEnumerator()
        {
            foreach (PerfCounter counter in _data)
            {
                yield return counter;
            }
        }

        /// <summary>
        /// The non-generic enumerator comes straight from the array and yields the same counters in
        /// the same order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _data.GetEnumerator();
        }
    }
}
