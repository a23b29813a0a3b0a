/*
 * Reads and writes schedules stored across three tables: each schedule row points through id_SD to
 * a scheduling_day row, which points through id_TS to one time_segment row, so a schedule with
 * several segments occupies several schedule rows sharing its id. Get and GetAll join the three
 * tables and fold the flat rows back into a Schedule holding SchedulingDay entries with
 * TimeSegment arrays, closing a group whenever the schedule id or day number changes. Create
 * writes one row per segment in each table, and Delete removes segments, then days, then schedule
 * rows. Every method except Get catches errors, traces them and keeps them in LastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using IxriTec.Core;
using System.Diagnostics;

namespace IxriTec.Aldario.FENMETRO
{
    /// <summary>
    /// Declares the switch name and type that configuration can use to filter this class's trace
    /// output.
    /// </summary>
    [Switch("IxriTec_SourceSwitch", typeof(SourceSwitch))]
    public class ScheduleCtrl
    {
        TraceSource tracer;
        SQLiteConnection conn;
        /// <summary>
        /// Cleared at the start of every method and set only in catch blocks, so it is null after a
        /// successful call; exceptions thrown from Get propagate to the caller instead of landing
        /// here.
        /// </summary>
        Exception lastError;

        public ScheduleCtrl(SQLiteConnection conn)
        {
            tracer = new TraceSource("IxriTec_TraceSource");

            this.conn = conn;
            lastError = null;
        }

        public Exception LastError { get { return lastError; } }

        /// <summary>
        /// Rows are grouped by consecutive day number into SchedulingDay entries, so the grouping
        /// relies on rows for one day arriving together.
        /// </summary>
        public Schedule Get(int _id)
        {
            lastError = null;
            SQLiteCommand cmd = conn.CreateCommand();
            // The INNER JOINs drop a schedule that has no day or segment rows, so such a schedule
            // reads as if it were absent.
            cmd.CommandText = "SELECT s.name as name, sd.day as day, ts.start as start, ts.end as end FROM schedule s INNER JOIN scheduling_day sd on s.id_SD=sd.id INNER JOIN time_segment ts on sd.id_TS=ts.id WHERE s.id= @id";

            cmd.Parameters.Add(new SQLiteParameter("id"));
            cmd.Parameters["id"].Value = _id;

            SQLiteDataReader dr = cmd.ExecuteReader();
            Schedule schedule = new Schedule();
            List<SchedulingDay> listOfDays = new List<SchedulingDay>();
            SchedulingDay onlyDay = new SchedulingDay();
            List<TimeSegment> listOfTimesSegment = new List<TimeSegment>();
            TimeSegment timeSegment = new TimeSegment();
            // -1 marks that no day has been opened yet.
            int idCurrSD = -1;
            try
            {
                // For rows (day 1, 8-12), (day 1, 14-18), (day 2, 9-13), the first row opens day 1
                // and the second adds a segment to it. The third row closes day 1 with two
                // segments and opens day 2, and the code after the loop adds day 2 with one
                // segment.
                while (dr.Read())
                {
                    // ID and Name are rewritten on every row with the same values; with no rows
                    // they keep the defaults of a new Schedule.
                    schedule.ID = _id;
                    schedule.Name = dr["name"].ToString();
                    // A change in the day number closes the day collected so far and starts a new one.
                    if (idCurrSD != int.Parse(dr["day"].ToString()))
                    {
                        // On the first row there is no collected day to close.
                        if (idCurrSD != -1)
                        {
                            onlyDay.Times = listOfTimesSegment.ToArray();
                            listOfDays.Add(onlyDay);
                            listOfTimesSegment = new List<TimeSegment>();
                        }
                        // A day value that is not integer text throws here; Get has no catch, so
                        // the exception reaches the caller after the finally closes the reader.
                        onlyDay.Day = int.Parse(dr["day"].ToString());
                        idCurrSD = onlyDay.Day;
                    }
                    // Start and end are parsed as short, so text outside -32768 to 32767 throws
                    // OverflowException.
                    timeSegment.StartTime = short.Parse(dr["start"].ToString());
                    timeSegment.EndTime = short.Parse(dr["end"].ToString());
                    listOfTimesSegment.Add(timeSegment);
                }
            }
            finally
            {
                dr.Close();
            }
            // The last open day is added after the loop with its segments; with no rows this still
            // adds one default day.
            onlyDay.Times = listOfTimesSegment.ToArray();
            listOfDays.Add(onlyDay);
            schedule.Days = listOfDays.ToArray();
            return schedule;
        }

        /// <summary>
        /// Returns null on any failure, with the error traced and stored in LastError; with no rows
        /// it returns an empty array.
        /// </summary>
        public Schedule[] GetAll()
        {
            lastError = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader dr = null;

            List<Schedule> listOfSchedules = new List<Schedule>();
            try
            {
                cmd = conn.CreateCommand();

                // There is no WHERE clause, so all schedules come back in one result and the
                // grouping below splits them by schedule id.
                cmd.CommandText = "SELECT s.id as id, s.name as name, sd.id as sd_id, sd.day as day, ts.id as ts_id, ts.start as start, ts.end as end " +
                    "FROM schedule s INNER JOIN scheduling_day sd on s.id_SD=sd.id INNER JOIN time_segment ts on sd.id_TS=ts.id";
                dr = cmd.ExecuteReader();

                Schedule schedule = new Schedule();
                List<SchedulingDay> listOfDays = new List<SchedulingDay>();
                SchedulingDay onlyDay = new SchedulingDay();
                List<TimeSegment> listOfTimesSegment = new List<TimeSegment>();
                TimeSegment timeSegment = new TimeSegment();

                // -1 means no schedule or day has been opened yet.
                int idCurrS = -1;
                int idCurrSD = -1;

                while (dr.Read())
                {

                    // A new schedule id first flushes the open day and the finished schedule, then
                    // starts fresh day and segment lists.
                    if (idCurrS != int.Parse(dr["id"].ToString()))
                    {
                        if (idCurrS != -1)
                        {
                            onlyDay.Times = listOfTimesSegment.ToArray();
                            listOfDays.Add(onlyDay);
                            schedule.Days = listOfDays.ToArray();
                            listOfSchedules.Add(schedule);
                            listOfDays = new List<SchedulingDay>();
                            listOfTimesSegment = new List<TimeSegment>();
                        }
                        schedule.ID = int.Parse(dr["id"].ToString());
                        schedule.Name = dr["name"].ToString();

                        idCurrS = schedule.ID;
                        // Resetting the day marker makes the first row of the new schedule open a
                        // day even when its day number equals the last one, without flushing that
                        // day a second time. Example: rows (s1, day 1), (s1, day 2), (s2, day 2)
                        // give s1 days 1 and 2, and give s2 its own day 2.
                        idCurrSD = -1;

                    }

                    // Days are grouped by day number within a schedule.
                    if (idCurrSD != int.Parse(dr["day"].ToString()))
                    {
                        if (idCurrSD != -1)
                        {
                            onlyDay.Times = listOfTimesSegment.ToArray();
                            listOfDays.Add(onlyDay);
                            listOfTimesSegment = new List<TimeSegment>();
                        }
                        onlyDay.Day = int.Parse(dr["day"].ToString());
                        idCurrSD = onlyDay.Day;
                    }

                    timeSegment.StartTime = short.Parse(dr["start"].ToString());
                    timeSegment.EndTime = short.Parse(dr["end"].ToString());
                    listOfTimesSegment.Add(timeSegment);

                }

                // Runs only when at least one row was read, so an empty result gives an empty
                // array, whereas Get would still add a default day.
                if (idCurrS != -1)
                {
                    onlyDay.Times = listOfTimesSegment.ToArray();
                    listOfDays.Add(onlyDay);
                    schedule.Days = listOfDays.ToArray();
                    listOfSchedules.Add(schedule);
                }
                dr.Close();

            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed execute command: {0}. Exception: {1}", cmd == null ? "(cmd==null)" : cmd.CommandText, ex.ToString());
                lastError = ex;
                // The finally below still runs and closes the reader.
                return null;
            }
            finally
            {
                // Covers the path where parsing throws before the reader is closed inside the try.
                if (dr != null) dr.Close();
            }



            return listOfSchedules.ToArray();
        }

        /// <summary>
        /// Row ids start after the current maximum of each table and are incremented per segment,
        /// so every segment gets its own time_segment, scheduling_day and schedule row.
        /// </summary>
        public bool Create(Schedule _schedule)
        {
            SQLiteCommand cmd = null;
            lastError = null;
            // -1 means the next id of that table has not been read yet.
            int idSD = -1;
            int idTS = -1;

            try
            {

                cmd = conn.CreateCommand();

                // A table's next id is MAX(id) + 1. On an empty table MAX gives NULL, whose text
                // is empty, so numbering starts at 0. Example: a largest scheduling_day id of 7
                // gives 8. A null Days array throws here, and the method returns false.
                if (_schedule.Days.Length != 0 && idSD == -1)
                {

                    cmd.CommandText = "SELECT MAX(id) FROM scheduling_day";
                    object newId = cmd.ExecuteScalar();
                    if (newId.ToString() != "")
                        idSD = int.Parse(newId.ToString()) + 1;
                    else
                        idSD = 0;
                }

                foreach (SchedulingDay sd in _schedule.Days)
                {
                    // The time_segment id is read once, at the first day that has segments, and
                    // later days keep counting from there. Days without segments write nothing, so
                    // their day number is not stored.
                    if (sd.Times.Length != 0 && idTS == -1)
                    {
                        cmd.CommandText = "SELECT MAX(id) FROM time_segment";
                        object newId = cmd.ExecuteScalar();
                        if (newId.ToString() != "")
                            idTS = int.Parse(newId.ToString()) + 1;
                        else
                            idTS = 0;
                    }


                    // Each segment writes a time_segment row, a scheduling_day row linked to it
                    // and a schedule row linked to that. Example: days with 2 and 1 segments, with
                    // largest existing ids 7 for days and 4 for segments, give segments 5, 6 and
                    // 7, days 8, 9 and 10, and three schedule rows carrying the schedule's ID.
                    foreach (TimeSegment ts in sd.Times)
                    {
                        cmd.CommandText = "INSERT INTO time_segment(id, start, end) VALUES (@id, @start, @end)";
                        cmd.Parameters.AddWithValue("id", idTS);
                        cmd.Parameters.AddWithValue("start", ts.StartTime);
                        cmd.Parameters.AddWithValue("end", ts.EndTime);
                        if (cmd.ExecuteNonQuery() != 1)
                            throw new Exception("Error INSERT time_segment");


                        cmd.CommandText = "INSERT INTO scheduling_day(id, day, id_TS) VALUES (@id, @day, @id_TS)";
                        cmd.Parameters.AddWithValue("id", idSD);
                        cmd.Parameters.AddWithValue("day", sd.Day);
                        cmd.Parameters.AddWithValue("id_TS", idTS);
                        if (cmd.ExecuteNonQuery() != 1)
                            throw new Exception("Error INSERT scheduling_day");

                        cmd.CommandText = "INSERT INTO schedule(id, name, id_SD) VALUES (@id, @name, @id_SD)";
                        // Every schedule row carries the same _schedule.ID, which is the value Get
                        // and Delete select on.
                        cmd.Parameters.AddWithValue("id", _schedule.ID);
                        cmd.Parameters.AddWithValue("name", _schedule.Name);
                        cmd.Parameters.AddWithValue("id_SD", idSD);
                        if (cmd.ExecuteNonQuery() != 1)
                            throw new Exception("Error INSERT scheduling_day");

                        // Both counters advance together, keeping one scheduling_day row per
                        // time_segment row.
                        idTS++;
                        idSD++;
                    }
                }

                // Also true when Days is empty, with nothing written.
                return true;

            }
            catch (Exception ex)
            {
                // Rows inserted before the failing step are not removed here.
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed execute command: {0}. Exception: {1}", cmd == null ? "(cmd==null)" : cmd.CommandText, ex.ToString());
                lastError = ex;
                return false;
            }

        }

        public bool Delete(int _id)
        {
            lastError = null;
            SQLiteCommand cmd = null;
            try
            {
                // With an unknown id the first step already throws, so nothing is deleted and
                // false is returned.
                cmd = conn.CreateCommand();

                // Order matters: the time_segment and scheduling_day rows are found by joining
                // from the schedule rows, so the schedule rows must go last. Removing them first
                // would leave the first two subqueries matching nothing.
                cmd.CommandText = "DELETE FROM time_segment WHERE id in (SELECT ts.id FROM schedule s INNER JOIN scheduling_day sd on s.id_SD=sd.id INNER JOIN time_segment ts on sd.id_TS=ts.id WHERE s.id= @id)";
                cmd.Parameters.AddWithValue("id", _id);
                // Each step requires at least one affected row: a schedule has one row per segment
                // in each table.
                if (cmd.ExecuteNonQuery() < 1)
                    throw new Exception("Error DELETING time_segment");

                cmd.CommandText = "DELETE FROM scheduling_day WHERE id in (SELECT sd.id FROM schedule s INNER JOIN scheduling_day sd on s.id_SD=sd.id WHERE s.id= @id)";
                cmd.Parameters.AddWithValue("id", _id);
                if (cmd.ExecuteNonQuery() < 1)
                    throw new Exception("Error DELETING scheduling_day");

                cmd.CommandText = "DELETE FROM schedule WHERE id= @id";
                cmd.Parameters.AddWithValue("id", _id);
                if (cmd.ExecuteNonQuery() < 1)
                    throw new Exception("Error DELETING schedule");

                return true;


            }
            catch (Exception ex)
            {
                // Steps completed before a failing one stay applied.
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed execute command: {0}. Exception: {1}", cmd == null ? "(cmd==null)" : cmd.CommandText, ex.ToString());
                lastError = ex;
                return false;
            }
        }

        /// <summary>
        /// Empties all three tables; empty tables are no failure.
        /// </summary>
        public bool DeleteAll()
        {
            lastError = null;
            SQLiteCommand cmd = null;
            try
            {
                cmd = conn.CreateCommand();

                cmd.CommandText = "DELETE FROM time_segment";
                // Affected row counts are ignored; only an exception makes the method return
                // false.
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM scheduling_day";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM schedule";
                cmd.ExecuteNonQuery();

                return true;


            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed execute command: {0}. Exception: {1}", cmd == null ? "(cmd==null)" : cmd.CommandText, ex.ToString());
                lastError = ex;
                return false;
            }
        }
    }
}
