/*
 * Tests the performance configuration types with xUnit. The first test builds a collector set from
 * a name and the shared counter list, then checks its XML string, its saved file and its clone.
 * The theories check two kinds of parsing: counter paths into host, instance and template, and
 * instance names into groups. Each test builds its own objects, taking the counter list and a
 * folder from PerfLogFiles.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.PerformanceManagement.Configuration.Counters;
using Xunit;

namespace LanroLia.PerformanceManagement.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void CollectorSetIsBuiltWrittenAndClonedWithItsCounters()
        {
            // The built set must hold exactly one collector of the counter data kind. That
            // collector carries the configuration name as its file name and the same counters in
            // the same order, since Assert.Equal compares the sequences element by element.
            var set = PerformanceConfiguration.CreateConfiguration("lanrolia.perf", PerfLogFiles.Counters)
                .Build(new PerformanceConfiguration.BuildConfigurationContext { HostName = "host1" });

            var collector = Assert.IsType<PerformanceCounterDataCollector>(Assert.Single(set.Collectors));
            Assert.Equal(PerfLogFiles.Counters, collector.Counters);
            Assert.Equal("lanrolia.perf", collector.FileName);

            // The XML must have a DataCollectorSet root. Its PerformanceCounterDataCollector
            // element lists one Counter element per counter, in order, and SchedulesEnabled holds
            // -1.
            var xml = XDocument.Parse(set.ToXmlString());
            Assert.Equal("DataCollectorSet", xml.Root.Name.LocalName);
            Assert.Equal(PerfLogFiles.Counters, xml.Root.Element("PerformanceCounterDataCollector").Elements("Counter").Select(c => c.Value));
            Assert.Equal("-1", xml.Root.Element("SchedulesEnabled").Value);

            var file = Path.Combine(PerfLogFiles.NewFolder(), "set.xml");
            set.SaveToXmlFile(file);
            // Descendants counts Counter elements at any depth of the saved file, so two must
            // match the two counters that the XML string above listed.
            Assert.Equal(2, XDocument.Load(file).Descendants("Counter").Count());

            // The clone must list the same counters, yet its collector must be a different object
            // from the original's.
            var clone = (DataCollectorSet)set.Clone();
            Assert.Equal(PerfLogFiles.Counters, clone.GetPerformanceCountersList());
            Assert.NotSame(collector, clone.Collectors.Single());
        }

        /// <summary>
        /// The three cases are a path with a host prefix and the _total instance, a path with the *
        /// wildcard and no host, and a path with no instance at all. In each case the template form
        /// drops the instance in parentheses.
        /// </summary>
        [Theory]
        [InlineData(@"\\host1\processor(_total)\% processor time", "host1", "_total", @"\processor(_total)\% processor time", @"\processor\% processor time", false, true)]
        [InlineData(@"\processor(*)\% processor time", null, "*", @"\processor(*)\% processor time", @"\processor\% processor time", true, false)]
        [InlineData(@"\memory\available mbytes", null, null, @"\memory\available mbytes", @"\memory\available mbytes", false, false)]
        public void CounterPathIsParsed(string path, string host, string instance, string withoutHost, string template, bool isAll, bool isTotal)
        {
            var counter = PerformanceCounter.ParseFullCounterName(path);

            Assert.Equal(host, counter.Host);
            Assert.Equal(instance, counter.Instance);
            Assert.Equal(withoutHost, counter.GetFullInstanceName(null));
            // A name passed here replaces the parsed host. For example, host1's path becomes
            // \\dc1\processor(_total)\% processor time, and a path without a host gets the prefix
            // added.
            Assert.Equal(@"\\dc1" + withoutHost, counter.GetFullInstanceName("dc1"));
            Assert.Equal(template, counter.GetTemplateFullName());
            Assert.Equal(isAll, counter.GetInstanceObject().IsAll);
            Assert.Equal(isTotal, counter.GetInstanceObject().IsTotal);
        }

        /// <summary>
        /// A name holding the separator splits at it, so disk:c gives disk and c. A name without
        /// the separator keeps the whole name in Group1 and null in Group2.
        /// </summary>
        [Theory]
        [InlineData("disk:c", "disk", "c")]
        [InlineData("_total", "_total", null)]
        public void InstanceIsSplitIntoGroups(string name, string group1, string group2)
        {
            var instance = PerformanceCounterInstance.Create(name, ':');
            Assert.Equal(group1, instance.Group1);
            Assert.Equal(group2, instance.Group2);
        }

        /// <summary>
        /// Text that is not a backslash-separated counter path must give null instead of a counter.
        /// </summary>
        [Theory]
        [InlineData("processor time")]
        public void TextThatIsNoCounterPathGivesNoCounter(string text)
        {
            Assert.Null(PerformanceCounter.ParseFullCounterName(text));
        }
    }
}
