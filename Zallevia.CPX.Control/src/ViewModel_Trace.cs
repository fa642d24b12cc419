/*
 * Presents a device's trace log, read over a CI connection, as a bindable list with uptime,
 * overflow and stopped flags. Update first queries uptime and trace status. It then rebuilds the
 * whole list, trying each raw entry as a channel, module and then global record. Each entry's time
 * since power-on is turned into wall-clock time using the uptime. Clear empties both the device
 * table and the local list.
 */
using System;
using System.Linq;
using Zallevia.CPX.CI;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using Zallevia.CPX.IniParser;
using Zallevia.CPX.Control.ViewModel;


namespace Zallevia.CPX.Control
{
    public class TraceEntry
    {

        public TraceEntry(TimeSpan time, TimeSpan uptime, string Module, string Channel, string Error, bool first)
        {
            // Entry times count from power-on, so the start is now minus uptime. With uptime 2 h
            // and an entry at 30 min read at 12:00, Time shows 10:30.
            Time = (DateTime.Now - uptime + time).ToString();
            this.Module = Module;
            this.Channel = Channel;
            this.Error = Error;

            // Only the first entry after power-on gets the system-start text; Comment stays null
            // otherwise.
            if (first)
                Comment = Zallevia.CPX.Control.Resources.CpxStrings.Trace_SystemStart;
        }

        public string Time { get; set; }
        public string Module { get; set; }
        public string Channel { get; set; }
        public string Error { get; set; }
        public string Comment { get; set; }

    }

    public class Trace : ViewModelBase
    {
        private Zallevia.CPX.IniParser.CPXIniParser IniParser;
        private ICIConnection CIConnection;
        /// <summary>
        /// These fields are reused as out targets for every entry and keep the last record each
        /// parser accepted.
        /// </summary>
        private CITraceEntryChannel channel;
        private CITraceEntryGlobal global;
        private CITraceEntryModule module;
        public ObservableCollection<TraceEntry> Entries    { get; set; }

        public string _Uptime = "-";
        public string Uptime { get { return _Uptime; } set { _Uptime = value; FirePropertyChanged("Uptime"); } }
        public bool _Overflow = false;
        public bool Overflow { get { return _Overflow; } set { _Overflow = value; FirePropertyChanged("Overflow"); } }
        public bool _Stopped = false;
        public bool Stopped { get { return _Stopped; } set { _Stopped = value; FirePropertyChanged("Stopped"); } }

        public Trace(Zallevia.CPX.IniParser.CPXIniParser iniParser, ICIConnection CIConnection)
        {
            this.IniParser = iniParser;
            this.CIConnection = CIConnection;
            Entries = new ObservableCollection<TraceEntry>();
        }

        public void Update()
        {
            TimeSpan uptime;
            // If the query fails, Uptime keeps its previous text, initially "-".
            if (CommandsTrace.GetSystemUptime(CIConnection, out uptime))
                Uptime = String.Format(Zallevia.CPX.Control.Resources.CpxStrings.Trace_Uptime, uptime.Days, uptime.Hours, uptime.Minutes, uptime.Seconds);

            CITraceStatus traceStatus;
            if (CommandsTrace.GetTraceStatus(CIConnection, out traceStatus))
            {
                Overflow = traceStatus.TableOverflow;
                Stopped = traceStatus.Stopped;
            }

            int entryCount;
            if (CommandsTrace.GetTraceEntryCount(CIConnection, out entryCount))
            {
                // The list is cleared only after the count is known, so a failed count query
                // leaves the old entries shown.
                Entries.Clear();
                byte[] entry;
                for (int i = 1; i <= entryCount; i++)
                {
                    // Entries are numbered 1..count. A failed read stops the refresh; the list
                    // then keeps only the entries read so far.
                    if (!CommandsTrace.GetTraceEntry(CIConnection, i, out entry))
                    {
                        return;
                    }

                    // The first parser that accepts the bytes decides the row; an entry matching
                    // none of the three is skipped. Module rows show "-" for channel, global rows
                    // "-" for both.
                    if (CITools.TryParseTraceEntryChannel(entry, out channel))
                        Entries.Add(new TraceEntry(channel.Date, uptime, channel.ModuleNumber.ToString(), channel.ChannelNumber.ToString(), ErrorNumberToString(channel.ErrorNumber), channel.FirstAfterPowerOn));
                    else if (CITools.TryParseTraceEntryModule(entry, out module))
                        Entries.Add(new TraceEntry(module.Date, uptime, module.ModuleNumber.ToString(), "-", ErrorNumberToString(module.ErrorNumber), module.FirstAfterPowerOn));
                    else if (CITools.TryParseTraceEntryGlobal(entry, out global))
                        Entries.Add(new TraceEntry(global.Date, uptime, "-", "-", ErrorNumberToString(global.ErrorNumber), global.FirstAfterPowerOn));


                }
                
            }
        }

        private string ErrorNumberToString(int errornumber)
        {
            // An error number with no error code is shown without text.
            var error = this.IniParser.ErrorCodes.FirstOrDefault(x => x.Id == errornumber);
            // With a matching code, id 5 renders as "5 - " followed by its messages text.
            // FirstOrDefault uses the first code if ids repeat.
            return error == null ? errornumber.ToString() : string.Format("{0} - {1}", errornumber, error.Messages.ToString());
        }
        public void Clear()
        {
            // The device table is cleared before the local list, so the view stays empty until the
            // next Update refills it.
            CommandsTrace.TraceClear(CIConnection);
            Entries.Clear();
        }
    }
}
