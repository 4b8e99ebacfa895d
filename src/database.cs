/*
 * Stores timed observations of the active window in a SQLite file and gives the program one object
 * to read, tag, group and purge them. Init must run first: inside one exclusive transaction it
 * upgrades the schema step by step up to CurrentVersion. Each sample is an obs row keyed by
 * DateTime ticks; window, process and system names become ids through get-or-insert lookups, and
 * samples link to user-defined groups and to case numbers. Write methods wrap their statements in
 * EnterTransaction/ExitTransaction pairs, and because many of them call one another, these pairs
 * nest. Preferences live as key/value rows in the settings table, and each getter returns a
 * default when its key is absent.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using TimeSprite1;


/// <summary>
/// Extends SqliteDb. Each method prepares its statements, binds them, steps them and disposes them
/// itself, so on normal completion no prepared query outlives the call that made it.
/// </summary>
public class database : SqliteDb {

  /// <summary>
  /// Static, so every instance in the process shares it and nothing resets it. Init sets it to true
  /// only when it builds the version-1 tables, which happens when the file had no schema
  /// (UserVersion 0).
  /// </summary>
  static bool created = false;

  /// <summary>
  /// On failure here, Dispose is called before rethrowing.
  /// </summary>
  public database( ) {
    try
    {
	    this.Timeout=90000;  //if database is busy for 90 seconds, give up
    }
    catch
    {
        this.Dispose( );
        throw;
    }
  }

  public void Init( ) {

    // Set again right before BEGIN EXCLUSIVE, so the 90-second busy limit also covers waiting for
    // the exclusive lock.
    Timeout=90000;
    // Every upgrade step below runs inside this one exclusive transaction. Another connection
    // therefore never sees a half-upgraded schema, and all the steps are committed together at END
    // TRANSACTION.
    Exec( "BEGIN EXCLUSIVE TRANSACTION" );

    // These checks are separate ifs, not else-ifs, and each block ends by setting UserVersion to
    // the next number. A new file at 0 therefore passes through every step up to 5, and a file at
    // 2 runs only steps 3, 4 and 5.
    if (this.UserVersion==0)
      {
      //create the tables we want
      Exec(@"CREATE TABLE obs
					(time	INTEGER PRIMARY KEY, 
					 window	TEXT, 
					 obstype INTEGER);");
      Exec(@"CREATE TABLE settings
					(setting TEXT PRIMARY KEY, 
					 value	INTEGER);");
      Exec(@"CREATE TABLE defined_groups
					(groupid INTEGER PRIMARY KEY AUTOINCREMENT, 
					 lastpicked INTEGER, 
					 name	TEXT UNIQUE);");
      Exec(@"CREATE TABLE group_map
					(title TEXT PRIMARY KEY, 
					 ixDefinedGroups INTEGER);");

      // created records that this call built the schema from an empty file, as opposed to
      // upgrading an existing one.
      this.UserVersion=1;
      created=true;
      } 

    if (this.UserVersion==1)
    {
      // add an index for the obstype column
      Exec("CREATE INDEX obstypeindex on obs (obstype);" );

      this.UserVersion=2;
    }

    if (this.UserVersion==2)
    {
      //create the tables we want for moving to normalised database
      Exec(@"CREATE TABLE processes
					(processid INTEGER PRIMARY KEY AUTOINCREMENT, 
					 processname	TEXT UNIQUE);");
      Exec(@"CREATE TABLE systems
					(systemid INTEGER PRIMARY KEY AUTOINCREMENT, 
					 systemname	TEXT UNIQUE);");
      Exec(@"CREATE TABLE windows
					(windowid INTEGER PRIMARY KEY AUTOINCREMENT, 
					 windowname	TEXT UNIQUE);");

      //change some tables to have the new columns
      Exec(@"ALTER TABLE defined_groups 
					 ADD COLUMN interval INTEGER;");
      Exec(@"ALTER TABLE defined_groups 
					 ADD COLUMN timelimit INTEGER;");
      // The UPDATE a few lines below sets timesheet to 1 on every existing group, whatever the
      // column default gives them.
      Exec(@"ALTER TABLE defined_groups 
					 ADD COLUMN timesheet INTEGER DEFAULT 1;");

      Exec(@"ALTER TABLE group_map 
					 ADD COLUMN wildcard INTEGER;");

      //create some new rows for our new stuff
      Exec(@"INSERT INTO windows(windowname) 
					 select distinct window from obs;");

      // Rows with obstype 1 become defined groups, one per distinct window text, with lastpicked
      // set to the latest time seen. For example, obstype-1 rows "Admin" at ticks 100 and 300 give
      // one group "Admin" with lastpicked 300. OR IGNORE skips names already present, because name
      // is UNIQUE.
      Exec(@"INSERT OR IGNORE INTO defined_groups(name, lastpicked) 
					 select window, MAX(time) from obs where obstype = 1 GROUP BY window;");
      Exec(@"UPDATE defined_groups 
					 SET timesheet = 1;");
      
      //change our obs table to normal form
      Exec(@"CREATE TEMPORARY TABLE obs_temp 
					(time	INTEGER PRIMARY KEY, 
					 window	TEXT);");   
		Exec("INSERT INTO obs_temp SELECT time, window FROM obs;");
		Exec("DROP TABLE obs;");
		Exec(@"CREATE TABLE obs 
					(time				INTEGER PRIMARY KEY, 
					 ixWindow			INTEGER, 
					 ixProcesses		INTEGER, 
					 ixDefinedGroups	INTEGER,   
					 ixSystems			INTEGER, 
					 note				TEXT);");
      // This is an inner match on window = windowname. A row whose window text is NULL matches no
      // windows row and is not copied. Migrated rows keep ixProcesses, ixDefinedGroups and
      // ixSystems as NULL.
      Exec(@"INSERT INTO obs (time, ixWindow) 
					  SELECT time, windowid FROM obs_temp, windows 
					  WHERE window = windowname;");

      Exec("DROP TABLE obs_temp;");

		// These indexes serve the group, process and window filters and joins used by GetObs, the
		// GetRecords overloads, DeleteGroup and PurgeRecords.
		Exec("CREATE INDEX obsgroupindex on obs (ixDefinedGroups);");
		Exec("CREATE INDEX processwindowindex on obs (ixProcesses, ixWindow);");
		Exec("CREATE INDEX processindex on obs (ixProcesses);");
		Exec("CREATE INDEX windowindex on obs (ixWindow);");


		this.UserVersion=3;
    }

    if (this.UserVersion==3)
    {
      //create the tables we want for fogbugz integration
      Exec(@"ALTER TABLE obs 
					 ADD COLUMN fogbugzbugid INTEGER;");
      Exec(@"ALTER TABLE obs 
					 ADD COLUMN fogbugzsubmitted INTEGER DEFAULT 0;");
	  // Sets 0 explicitly on every existing row, so GetRecordsToUpload's filter treats them all as
	  // not yet submitted.
	  Exec(@"UPDATE obs 
					 SET fogbugzsubmitted = 0;");
	  // bugid is the case number. active stores FBCase.Open as 1 or 0. last_used holds the ticks
	  // written by UpdateCaseLastPicked.
	  Exec(@"CREATE TABLE fogbugz_cases 
					(bugid				INTEGER PRIMARY KEY, 
					 active				INTEGER DEFAULT 1, 
					 priority			INTEGER, 
					 last_used			INTEGER, 
					 title				TEXT);");

	  // The column pair matches GetRecordsToUpload's filter on fogbugzbugid and fogbugzsubmitted.
	  Exec("CREATE INDEX fogbugzsubmittedindex on obs (fogbugzbugid, fogbugzsubmitted);");


	  this.UserVersion=4;

    }
    
    if (this.UserVersion==4)
    {
      // The value column has INTEGER affinity, but SQLite keeps this non-numeric text as text.
      Exec(@"INSERT INTO settings (setting, value) 
					 VALUES ('DBOwner', 'TimeSprite');");

      this.UserVersion=5;

    }

    Exec( "END TRANSACTION" );

    // This check runs after the commit. A file marked with a newer schema, for example 7, matches
    // none of the blocks above and is rejected here against CurrentVersion (5).
    if (this.UserVersion>CurrentVersion) {
      throw new ApplicationException("The TimeSprite database is an unknown version");
    }

    // A one-time raise of retention. If retain is below 9999 and retainextended is still 0, retain
    // becomes 9999 and the flag becomes 1. For example, retain 30 with flag 0 becomes 9999 with
    // flag 1; if the user later sets 30 again, the next Init leaves it alone because the flag is
    // now set.
    int currentRetention=Retain;
    if (currentRetention<9999 && RetainExtended==0)
    {
      Retain=9999;
      RetainExtended=1;
    }

  }

  /// <summary>
  /// First rejects any time within ±40 seconds of an existing sample; that DuplicateObsException is
  /// thrown before the try, so it keeps its type. Inside the try, the window and process are
  /// resolved to ids (inserted if new) and the sample row is inserted. Any failure there is
  /// rethrown as DatabaseError carrying only the original message.
  /// </summary>
  public void AddObs( string WindowTitle, string ProcessName, DateTime Time ) {

    SqliteQuery Q=null;
    long windowid,processid;

    if (CheckDuplicateObs(Time))
    {
      throw new DuplicateObsException("Duplicate observation at time " + Time.ToString());
    }

    try {
	  EnterTransaction( );

	  processid=GetProcessID(ProcessName);
	  windowid=GetWindowID(WindowTitle);

      // ixDefinedGroups and fogbugzbugid stay NULL; the Map* and SetCase methods fill them in
      // later.
      Q=this.Prepare( @"INSERT INTO obs (ixWindow, ixProcesses, time) 
						VALUES ($window, $process, $time);" );
      Q.Bind( "$time",    Time.Ticks );
      Q.Bind( "$window",  windowid );
      Q.Bind( "$process", processid );
      Q.Step( );
	  Q.Dispose();

	  ExitTransaction();			
	} catch (Exception EX) {
      if (Q!=null) Q.Dispose( );
      throw new DatabaseError( EX.Message );
    }

  }

  /// <summary>
  /// Same flow as the overload above but without a process, so ixProcesses stays NULL.
  /// SetFogbugzInterval uses this overload to insert filler samples.
  /// </summary>
  public void AddObs( string WindowTitle, DateTime Time ) {

    SqliteQuery Q=null;
    long windowid;


    if (CheckDuplicateObs(Time))
    {
      throw new DuplicateObsException("Duplicate observation at time " + Time.ToString());
    }

    try {
	  EnterTransaction( );

	  windowid=GetWindowID(WindowTitle);

      Q=this.Prepare( @"INSERT INTO obs (ixWindow, time) 
						VALUES ($window, $time);" );
      Q.Bind( "$time",   Time.Ticks );
      Q.Bind( "$window", windowid );
      Q.Step( );
	  Q.Dispose();

	  ExitTransaction();			

	} catch (Exception EX) {
      if (Q!=null) Q.Dispose( );
      throw new DatabaseError( EX.Message );
    }

  }

  public static bool Created {
    get {
      return created;
    }
  }

  /// <summary>
  /// Read from the 'idle' settings row; the existing comment gives the default when the row is
  /// absent.
  /// </summary>
  public int Idle {
    get {
      SqliteQuery Q=null;
      int retval=5; //default 5 min timeout if not found
      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'idle';" );

      if (Q.Step()==Sqlite.ROW)
	{
	  retval=Q.ColumnInt(0);
	} 

      Q.Dispose( );
     
	  return retval;
    }
    set {
      SqliteQuery Q=null;   
      // setting is the PRIMARY KEY, so INSERT OR REPLACE overwrites the earlier value instead of
      // adding a second row. Every settings setter below uses the same pattern.
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('idle', $idle);" );
      Q.Bind("$idle", value);

	  EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	  ExitTransaction();			

    }
  }



  /// <summary>
  /// Returns the id for an exact process name, or inserts the name and returns the new row id. The
  /// lookup and the insert share one EnterTransaction/ExitTransaction pair.
  /// </summary>
  public long GetProcessID(string Process) {
  
        SqliteQuery QI, Q=null;
        long retval;
		Q = this.Prepare(@"SELECT processid FROM processes 
						WHERE processname = $process;");
		Q.Bind("$process", Process);
		
		EnterTransaction();
		
		if (Q.Step()==Sqlite.ROW)
		{
			retval=Q.ColumnInt(0);
		}
		else  
		{
			// add a new process
			QI=this.Prepare(@"INSERT INTO processes (processname) VALUES ($process);");
			QI.Bind( "$process",  Process  );
			QI.Step();
			retval = QI.LastInsertRowID;
			QI.Dispose();
		} 

		Q.Dispose();

		ExitTransaction();

		return retval;
	}

  /// <summary>
  /// Same get-or-create pattern for window titles. AddObs and ChangeRecords use it to turn a title
  /// into ixWindow.
  /// </summary>
  public long GetWindowID(string Window) {
  
        SqliteQuery QI, Q=null;
        long retval;
		Q = this.Prepare(@"SELECT windowid FROM windows 
						WHERE windowname = $window;");
		Q.Bind("$window", Window);
		
		EnterTransaction();
		
		if (Q.Step()==Sqlite.ROW)
		{
			retval=Q.ColumnInt(0);
		}
		else  
		{
			// add a new window
			QI=this.Prepare(@"INSERT INTO windows (windowname) VALUES ($window);");
			QI.Bind( "$window",  Window  );
			QI.Step();
			retval = QI.LastInsertRowID;
			QI.Dispose();
		} 

		Q.Dispose();

		ExitTransaction();

		return retval;
	}

  /// <summary>
  /// Same get-or-create pattern for the systems table.
  /// </summary>
  public long GetSystemID(string System) {
  
        SqliteQuery QI, Q=null;
        long retval;
		Q = this.Prepare(@"SELECT systemid FROM systems 
						WHERE systemname = $system;");
		Q.Bind("$system", System);
		
		EnterTransaction();
		
		if (Q.Step()==Sqlite.ROW)
		{
			retval=Q.ColumnInt(0);
		}
		else  
		{
			// add a new system
			QI=this.Prepare(@"INSERT INTO systems (systemname) VALUES ($system);");
			QI.Bind( "$system",  System  );
			QI.Step();
			retval = QI.LastInsertRowID;
			QI.Dispose();
		} 

		Q.Dispose();

		ExitTransaction();

		return retval;
	}

  /// <summary>
  /// Returns at most 20 group names, most recently picked first.
  /// </summary>
  public ArrayList GetUserObs( ) {
    SqliteQuery Q=null;
    ArrayList L=null;
    string temp;

    Q=this.Prepare( @"SELECT name, lastpicked FROM defined_groups 
						ORDER BY lastpicked DESC 
						LIMIT 20;" );
      
    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
      temp=Q.ColumnText(0);
      L.Add( temp);
    } 

    Q.Dispose( );

    return L;
  }

  /// <summary>
  /// Returns every group name in alphabetical order.
  /// </summary>
  public ArrayList GetAllUserObs( ) {
    SqliteQuery Q=null;
    ArrayList L=null;
    string temp;

    Q=this.Prepare( @"SELECT name FROM defined_groups 
						ORDER BY name" );
      
    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
      temp=Q.ColumnText(0);
      L.Add( temp );
    } 

    Q.Dispose( );

    return L;
  }

  /// <summary>
  /// Counts the samples in [Start, End) for each combination of process, window and group, and
  /// makes one title per combination. For example, three samples of the same window and process,
  /// two ungrouped and one in "A", give two entries with counts 2 and 1. SQLite sorts NULL lowest,
  /// so samples without a process come last under DESC.
  /// </summary>
  public ArrayList GetObs( DateTime Start, DateTime End ) {
    SqliteQuery Q=null;
    ArrayList L = null;
    title temp = null;

    Q=this.Prepare( @"SELECT windowname, ixProcesses, count(time), defined_groups.name FROM obs, windows 
						LEFT OUTER JOIN defined_groups ON obs.ixDefinedGroups = defined_groups.groupid 
						WHERE time >= $start 
						AND time < $end 
						AND ixWindow = windowid 
						GROUP BY ixProcesses, ixWindow, ixDefinedGroups 
						ORDER BY ixProcesses DESC;" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );

    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) { 
      temp = new title(Q.ColumnText(0), Q.ColumnInt(1));
	  temp.Obs = Q.ColumnInt(2); 
	  temp.Group = Q.ColumnText(3); 
      L.Add( temp ); 
    } 
    
    Q.Dispose( );
    
    return L;
  }

  /// <summary>
  /// Counts only samples whose group join fails, per window. These are samples with ixDefinedGroups
  /// NULL, 0 (set by UnGroupTime), or pointing at a group that no longer exists; AUTOINCREMENT ids
  /// start at 1, so 0 never matches.
  /// </summary>
  public ArrayList GetObsForMap( DateTime Start, DateTime End ) {
    SqliteQuery Q=null;
    ArrayList L = null;
    title temp = null;

    Q=this.Prepare( @"SELECT windowname, count(time) FROM obs, windows 
						LEFT OUTER JOIN defined_groups ON obs.ixDefinedGroups = defined_groups.groupid 
						WHERE time >= $start 
						AND time < $end 
						AND defined_groups.name IS NULL 
						AND ixWindow = windowid 
						GROUP BY ixWindow;" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );

    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) { 
      temp = new title(Q.ColumnText(0));
	  temp.Obs = Q.ColumnInt(1); 
      L.Add( temp ); 
    } 
    
    Q.Dispose( );
    
    return L;
  }

  /// <summary>
  /// min() returns a single row even when obs is empty. If the value read back is 0, the current
  /// time is returned instead.
  /// </summary>
  public DateTime MinTime {
    get {
      SqliteQuery Q=null;
      long minticks;
      DateTime retval = DateTime.Now;

      Q=this.Prepare( @"SELECT min(time) FROM obs;" );

      if (Q.Step( )==Sqlite.ROW)
      {
	    minticks=Q.ColumnInt64(0);
	    if (minticks!=0)
	    {
	      retval=new DateTime(minticks);
		}
      }

      Q.Dispose( );
      return retval;
    }
  }

  /// <summary>
  /// Same fallback as MinTime: if the value read back is 0, the current time is returned.
  /// </summary>
  public DateTime MaxTime {
    get {
      SqliteQuery Q=null;
      long maxticks;
      DateTime retval = DateTime.Now;

      Q=this.Prepare( @"SELECT max(time) FROM obs;" );

      if (Q.Step( )==Sqlite.ROW)
      {
	    maxticks=Q.ColumnInt64(0);
	    if (maxticks!=0)
	    {
	      retval=new DateTime(maxticks);
		} 
      }
     
	  Q.Dispose( );
      return retval;
    }
  }

  
  /// <summary>
  /// Walks untransmitted, case-tagged samples in time order and merges them into FBInterval spans.
  /// A sample extends the current span when it has the same case and lies at most 90 seconds after
  /// the span's end; otherwise the span is closed with 30 seconds of padding on each side and a new
  /// one starts. Example for case 7: samples at T, T+60s and T+150s form one span; a sample at
  /// T+300s closes it as T-30s to T+180s.
  /// </summary>
  public ArrayList GetRecordsToUpload() {
    SqliteQuery Q=null;
    DateTime time, tempDateTime;
    FBInterval currentInterval=null;
    ArrayList L = null;
    int currentCase;

    Q=this.Prepare( @"SELECT time, fogbugzbugid 
						FROM obs 
						WHERE fogbugzbugid > 0  
						AND (fogbugzsubmitted IS NULL OR fogbugzsubmitted = 0) 
						ORDER BY time;" );

    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
	  time = new DateTime(Q.ColumnInt64(0));
	  currentCase = Q.ColumnInt(1);

	  if (currentInterval==null)
	  {
	    // The title is passed as null; SetFogbugzInterval later stores Interval.Title through
	    // AddCase.
	    currentInterval=new FBInterval(currentCase, null, time, time); //use time for both start and end - will extend these
	    L.Add(currentInterval);
	  }
	  else
	  {
	    // DateTime is a value type, so shifting tempDateTime leaves currentInterval.End unchanged.
	    // The test is strictly greater, so a gap of exactly 90 seconds still extends the span.
	    tempDateTime = currentInterval.End; tempDateTime=tempDateTime.AddSeconds(90);
	    if (time>tempDateTime || currentInterval.CaseNo != currentCase)
	    {
	      tempDateTime=currentInterval.Start; currentInterval.Start=tempDateTime.AddSeconds(-30);
	      tempDateTime=currentInterval.End;   currentInterval.End=tempDateTime.AddSeconds(30);
	      currentInterval = new FBInterval(currentCase, null, time, time);
	      L.Add(currentInterval);
	    }
	    else
	    {
	      currentInterval.End=time;
	    }
	  }
    } 

    Q.Dispose( );

    // The loop only pads a span when a later one replaces it, so the last span is padded here.
    if (currentInterval!=null)
    {
      tempDateTime=currentInterval.Start; currentInterval.Start=tempDateTime.AddSeconds(-30);
      tempDateTime=currentInterval.End;   currentInterval.End=tempDateTime.AddSeconds(30);
    } 

    return L;
  }

  /// <summary>
  /// Marks every sample in the inclusive range [Start, End] as submitted, whatever its case number,
  /// and returns how many rows changed. Unlike GetRecords, the end bound is inclusive here.
  /// </summary>
  public int SetUploaded(DateTime Start, DateTime End) {
    SqliteQuery Q=null;

    Q=this.Prepare( @"UPDATE obs 
						SET fogbugzsubmitted = 1 
						WHERE time >= $start 
						AND time <= $end;" );
    Q.Bind("$start", Start.Ticks);
    Q.Bind("$end", End.Ticks);

    EnterTransaction( );
    
    Q.Step( );
    
    int retval = Q.Changes;

    Q.Dispose( );

    ExitTransaction();

	return retval;

  }

  /// <summary>
  /// Text uses * as its wildcard, which becomes % for LIKE; for example "*mail*" becomes "%mail%".
  /// A sample matches on its window title or its process name. hasgroup is true for any non-empty
  /// group text.
  /// </summary>
  public ArrayList GetRecords( DateTime Start, DateTime End, string Text) {

    SqliteQuery Q=null;
    string temp;
    ArrayList L = null;
    bool hasgroup;
    ActivityRecord tempact = null;

    
    Q=this.Prepare( @"SELECT time, windowname, processid, processname, defined_groups.name, fogbugzbugid 
						FROM obs, windows 
						LEFT OUTER JOIN processes ON obs.ixProcesses = processes.processid 
						LEFT OUTER JOIN defined_groups ON obs.ixDefinedGroups = defined_groups.groupid 
						WHERE time >= $start 
						AND time < $end 
						AND ixWindow = windowid 
						AND (windowname LIKE $text OR processname LIKE $text) 
						ORDER BY time;" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );
    Q.Bind( "$text",  Text.Replace("*","%")  );

    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
      temp=Q.ColumnText(4);

	  hasgroup=false;

	  if (!temp.Equals(String.Empty))
	  {
	    hasgroup=true;
	  }

	  DateTime t = new DateTime(Q.ColumnInt64(0));
	  tempact=new ActivityRecord(t, Q.ColumnText(1), Q.ColumnInt(2), Q.ColumnInt64(5), Q.ColumnText(3), temp, hasgroup);
      L.Add( tempact ); 
    } 
    
    Q.Dispose( );
    return L;
   
  }

  /// <summary>
  /// Same as the overload above, without the text filter.
  /// </summary>
  public ArrayList GetRecords( DateTime Start, DateTime End) {

    SqliteQuery Q=null;
    string temp;
    ArrayList L = null;
    bool hasgroup;
    ActivityRecord tempact = null;


    Q=this.Prepare( @"SELECT time, windowname, processid, processname, defined_groups.name, fogbugzbugid 
						FROM obs, windows 
						LEFT OUTER JOIN processes ON obs.ixProcesses = processes.processid 
						LEFT OUTER JOIN defined_groups ON obs.ixDefinedGroups = defined_groups.groupid 
						WHERE time >= $start 
						AND time < $end 
						AND ixWindow = windowid 
						ORDER BY time;" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );

    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
	  temp=Q.ColumnText(4);

	  hasgroup=false;

	  if (!temp.Equals(String.Empty))
	    {
	    hasgroup=true;
	    }

		DateTime t = new DateTime(Q.ColumnInt64(0));
		tempact=new ActivityRecord(t, Q.ColumnText(1), Q.ColumnInt(2), Q.ColumnInt64(5), Q.ColumnText(3), temp, hasgroup);
      L.Add( tempact ); 
    } 
    
    Q.Dispose( );
    
    return L;
   
  }

  /// <summary>
  /// Time becomes milliseconds since the Unix epoch, computed from the stored ticks with no
  /// time-zone conversion; a sample one second after the epoch exports as 1000. Every record gets
  /// this machine's name as System. There is no ORDER BY, so row order is not specified.
  /// </summary>
  public ArrayList GetExportRecords( DateTime Start, DateTime End) {

    SqliteQuery Q=null;

    ArrayList L = null;
    ExportRecord temp=null;
    string sysName=null;


    Q=this.Prepare( @"SELECT obs.time, windowname, processname, defined_groups.name, obs.note, obs.fogbugzbugid, obs.fogbugzsubmitted, fogbugz_cases.title 
						FROM obs, windows 
						LEFT OUTER JOIN processes ON obs.ixProcesses = processes.processid 
						LEFT OUTER JOIN defined_groups ON obs.ixDefinedGroups = defined_groups.groupid 
						LEFT OUTER JOIN fogbugz_cases ON obs.fogbugzbugid = fogbugz_cases.bugid 
						WHERE obs.time >= $start 
						AND obs.time < $end 
						AND ixWindow = windowid;" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );

    L=new ArrayList();
    sysName=SystemInformation.ComputerName;

    while (Q.Step( )==Sqlite.ROW) {
	  temp=new ExportRecord();

	  temp.Time = (Q.ColumnInt64(0) - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
	  temp.Window = Q.ColumnText(1);
	  temp.Process = Q.ColumnText(2);
	  temp.Group = Q.ColumnText(3);
	  temp.Note = Q.ColumnText(4);
	  temp.System = sysName; 

	  temp.FogBugzID = Q.ColumnInt64(5);
	  temp.FogBugzSubmitted = Q.ColumnInt(6);
	  temp.FogBugzTitle = Q.ColumnText(7);
      L.Add( temp ); 

    } 
    
    Q.Dispose( );
    
    return L;
   
  }


  /// <summary>
  /// Moves each listed sample to the window named NewActivity (created if needed) and clears its
  /// process. Returns the total number of rows changed; a time with no sample adds 0.
  /// UpdateGroupLastPicked also creates a defined group named NewActivity if none exists, and
  /// stamps its lastpicked.
  /// </summary>
  public int ChangeRecords( DateTime[] Times, string NewActivity) {
    SqliteQuery Q=null;
    int i;
    int total=0;
    long windowid;

    windowid=GetWindowID(NewActivity);

    Q=this.Prepare( @"UPDATE obs 
					    SET ixWindow = $activity, ixProcesses = NULL 
						WHERE time = $time;" );
    Q.Bind("$activity",windowid);

    EnterTransaction( );

    for( i=0 ; i<Times.Length ; i++ ) {
      Q.Bind( "$time", Times[i].Ticks );
      Q.Step( );
      total += Q.Changes;
      Q.Reset( );
    }
    
    UpdateGroupLastPicked(NewActivity);

    Q.Dispose( );

    ExitTransaction();

    return total;
  }

  /// <summary>
  /// Deletes samples in [Start, End) whose window title matches Text, with * turned into %. Unlike
  /// GetRecords, the process name is not matched. Window rows left without samples are removed
  /// later by PurgeRecords.
  /// </summary>
  public int DeleteRecords( DateTime Start, DateTime End, string Text) {

    SqliteQuery Q=null;
   
    Q=this.Prepare( @"DELETE FROM obs 
						WHERE time >= $start 
						AND time < $end 
						AND ixWindow IN 
						(SELECT windowid FROM windows WHERE windowname LIKE $text);" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );
    Q.Bind( "$text",  Text.Replace("*","%")  );

    EnterTransaction( );
    Q.Step( );
    int retval = Q.Changes;
    Q.Dispose( );
    ExitTransaction();

    return retval;
  }

  /// <summary>
  /// Deletes every sample in [Start, End) and returns how many were removed.
  /// </summary>
  public int DeleteRecords( DateTime Start, DateTime End) {

    SqliteQuery Q=null;

    Q=this.Prepare( @"DELETE FROM obs 
						WHERE time >= $start 
						AND time < $end;" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );

    EnterTransaction( );
    Q.Step( );
    int retval = Q.Changes;
    Q.Dispose( );
    ExitTransaction();

    return retval;
  }


  /// <summary>
  /// Deletes samples at exactly these tick values, summing the rows removed; a time with no sample
  /// adds 0.
  /// </summary>
  public int DeleteRecords( DateTime[] Times ) {
    SqliteQuery Q=null;
    int i;
    int total=0;


    Q=this.Prepare( @"DELETE FROM obs 
						WHERE time = $time;" );

    EnterTransaction( );

    for( i=0 ; i<Times.Length ; i++ ) {
      Q.Bind( "$time", Times[i].Ticks );
      Q.Step( );
      total += Q.Changes;
      Q.Reset( );
    }
    Q.Dispose( );

    ExitTransaction();
	
    return total;
  }

  /// <summary>
  /// Same as the pattern overload, but the title must match exactly, so * is not translated.
  /// </summary>
  public int DeleteRecordsExact( DateTime Start, DateTime End, string Text) {

    SqliteQuery Q=null;
   
    Q=this.Prepare( @"DELETE FROM obs 
						WHERE time >= $start 
						AND time < $end 
						AND ixWindow IN 
						(SELECT windowid FROM windows WHERE windowname = $text);" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );
    Q.Bind( "$text",  Text    );

    EnterTransaction( );
    Q.Step( );
    int retval = Q.Changes;
    Q.Dispose( );
    ExitTransaction();

    return retval;
  }

  /// <summary>
  /// Each dbGroupInfo is built from the group id alone, most recently picked first.
  /// </summary>
  public ArrayList GetDefinedGroups( ) {
    SqliteQuery Q=null;
    ArrayList L=null;
    dbGroupInfo temp=null;

    Q=this.Prepare( @"SELECT groupid FROM defined_groups 
						ORDER BY lastpicked DESC;" );
      
    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
      temp = new dbGroupInfo( Q.ColumnInt64(0));

      L.Add(temp);
    } 

    Q.Dispose( );

    return L;
  }

  /// <summary>
  /// Only active rows are selected, so Open is set to true without reading the column. UpdateCases
  /// compares its incoming list against this list.
  /// </summary>
  public ArrayList GetActiveCases( ) {
    SqliteQuery Q=null;
    ArrayList L=null;
    FBCase temp=null;

    Q=this.Prepare( @"SELECT bugid, title, priority, last_used FROM fogbugz_cases 
						WHERE active = 1 
						ORDER BY bugid;" );
      
    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
      temp = new FBCase(Q.ColumnInt(0), Q.ColumnText(1));
      temp.Priority = Q.ColumnInt(2);
      temp.Open = true;
      temp.LastRef = Q.ColumnInt64(3);

      L.Add(temp);
    } 

    Q.Dispose( );

    return L;
  }

  /// <summary>
  /// Includes inactive cases too. Open is not read from the active column here.
  /// </summary>
  public ArrayList GetAllCases( ) {
    SqliteQuery Q=null;
    ArrayList L=null;
    FBCase temp=null;

    Q=this.Prepare( @"SELECT bugid, title, priority, last_used FROM fogbugz_cases 
						ORDER BY last_used DESC;" );
      
    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
      temp = new FBCase(Q.ColumnInt(0), Q.ColumnText(1));
      temp.Priority = Q.ColumnInt(2);
      temp.LastRef = Q.ColumnInt64(3);

      L.Add(temp);
    } 

    Q.Dispose( );

    return L;
  }


  /// <summary>
  /// Merges two lists sorted by case number. Example: stored {3,5,8}, incoming {5,6}. Case 3 is
  /// disabled; 5 is updated only if its title, priority or open state differ; 6 is added and
  /// returned; 8, left over, is disabled. NewList is sorted in place. A case that is stored but
  /// inactive is not in OldList, so it goes through AddCase, which updates the existing row, and it
  /// is returned as new.
  /// </summary>
  public ArrayList UpdateCases(ArrayList NewList) {

    /*   updates the database with NEW information about fogbugz cases,
	 returns the arraylist of FBCase of first cases that we didn't know about.
    */

    ArrayList OldList=null;
    ArrayList retval=null;

    FBCase o, n, t, r;
    int i,j;

    casesorter cs=null;
    

    o=null;
    n=null;
    t=null;
    r=null;

    OldList=GetActiveCases();

    // need to sort them in ascending bugid order
    cs=new casesorter();
    // The merge below depends on both lists being in the same ascending order.
    OldList.Sort(cs);
    NewList.Sort(cs);

    retval = new ArrayList();

    i=0;
    j=0;
    while (i<OldList.Count && j<NewList.Count)
    {
      o=(FBCase)OldList[i];
      n=(FBCase)NewList[j];

      if (o.CaseNo == n.CaseNo)
      {
	if ( !(o.Title.Equals(n.Title))
	   || (o.Priority != n.Priority)
	   || (o.Open != n.Open) 
	   ){
	  UpdateCase(n);
	}
	i++;
	j++;
      }
      else if (o.CaseNo < n.CaseNo)
      {
      // we have an old case that is no longer in our filter. Let's disable it
	o.Open = false;
	UpdateCase(o);
	i++;
      }
      else  //(o.CaseNo > n.CaseNo)
      {
      //add it to the database
	AddCase(n);	
	j++;
	// but add it to the retval....
	retval.Add(n);
      }
    }
    // add any remaining new cases
    while (j<NewList.Count)
    {
      r=(FBCase)NewList[j];
      AddCase(r);
      j++;
      retval.Add(r);
    }

    // disable any remaining old cases
   
    while (i<OldList.Count)
    {
      t = (FBCase)OldList[i];
      t.Open=false;
      UpdateCase(t);
      i++;
    }

    return retval;
    
  }

  /// <summary>
  /// Returns every title mapped to the named group, both exact and wildcard titles, alphabetically.
  /// </summary>
  public ArrayList GetGroupMembers( string Group ) {

    SqliteQuery Q=null;
    ArrayList L=null;
    string temp;

    Q=this.Prepare( @"SELECT title FROM group_map, defined_groups 
						WHERE ixDefinedGroups = groupid 
						AND name = $group 
						ORDER BY title;" );
    Q.Bind( "$group", Group );

    L=new ArrayList();

    while (Q.Step( )==Sqlite.ROW) {
      temp = Q.ColumnText(0);
      L.Add( temp );
    } 
    
    Q.Dispose( );

    return L;
  }

  /// <summary>
  /// Exact match on the group name, using SQLite's default binary comparison.
  /// </summary>
  public bool DefinedGroupExists( string Group ) {

    SqliteQuery Q=null;

    Q=this.Prepare( @"SELECT groupid FROM defined_groups 
						WHERE name = $group;" );

    Q.Bind( "$group", Group );

    bool retval;

    if (Q.Step( )==Sqlite.ROW) {
      retval=true;
    } 
    else {
      retval=false;
    }
    
    Q.Dispose( );

    return retval;
  }

  /// <summary>
  /// True when the exact title has a row in group_map, whichever group it points to.
  /// </summary>
  public bool GroupMemberExists( string Member ) {

    SqliteQuery Q=null;

    Q=this.Prepare( @"SELECT ixDefinedGroups FROM group_map 
						WHERE title = $member;" );
    Q.Bind( "$member", Member );

    bool retval;

    if (Q.Step( )==Sqlite.ROW) {
      retval=true;
    } 
    else {
      retval=false;
    }
    
    Q.Dispose( );

    return retval;
  }

  /// <summary>
  /// Returns Unclassified when no group has this name, Excluded when timesheet is 0, and Included
  /// for any other value.
  /// </summary>
  public TimeSheetStatus IncludeGroupInTimesheet( string Group ) {

    SqliteQuery Q=null;
	TimeSheetStatus retval=TimeSheetStatus.Unclassified;

    Q=this.Prepare( @"SELECT timesheet FROM defined_groups 
						WHERE name = $group;" );
    Q.Bind( "$group", Group );


    if (Q.Step( )==Sqlite.ROW) {
      if (Q.ColumnInt(0) == 0)
      {
        retval=TimeSheetStatus.Excluded;
      }
      else
      {
        retval=TimeSheetStatus.Included;
      }
    } 
    
    Q.Dispose( );

    return retval;
  }

  /// <summary>
  /// Get-or-create for a group name. A new group gets lastpicked set to now, and GroupsUpdated is
  /// stamped; its setter opens a nested transaction.
  /// </summary>
  public long GetDefinedGroupID(string Group) {
    
	SqliteQuery QI, Q=null;
    long retval;

    Q=this.Prepare( @"SELECT groupid FROM defined_groups 
						WHERE name = $group;" );
    Q.Bind("$group",Group);

	EnterTransaction();

    if (Q.Step( )==Sqlite.ROW) {
      retval=Q.ColumnInt(0);
    }
    else  
    {
      // add a new group
      QI=this.Prepare(@"INSERT INTO defined_groups (name, lastpicked) VALUES ($group, $time);");
      QI.Bind( "$group",  Group  );
      QI.Bind( "$time",  DateTime.Now.Ticks );
      QI.Step();
      retval = QI.LastInsertRowID;
      QI.Dispose();

	  GroupsUpdated=DateTime.Now;
    } 

    Q.Dispose();

	ExitTransaction();

    return retval;
  }

  /// <summary>
  /// If Title is itself a group name, every title mapped to that group moves to Group, and then
  /// Title is mapped to Group. Example: titles "Inbox" and "Outbox" in group "Mail";
  /// MapGroup("Mail","Comms") moves both to Comms and adds "Mail"→Comms. Group is created if
  /// missing, and its lastpicked is stamped.
  /// </summary>
  public void MapGroup( string Title, string Group ) {

    SqliteQuery QI, Q=null;
    long destgroup, srcgroup;
    
	EnterTransaction();

    if (DefinedGroupExists(Title)) {

        // move existing group to this one
        srcgroup = GetDefinedGroupID(Title);
        destgroup = GetDefinedGroupID(Group);

        Q=this.Prepare( @"UPDATE group_map 
                        SET ixDefinedGroups = $newgroup 
                        WHERE ixDefinedGroups = $oldgroup;" );
		Q.Bind( "$newgroup", destgroup );
        Q.Bind( "$oldgroup", srcgroup );

        Q.Step();
        Q.Dispose();

    } 
    
    destgroup=GetDefinedGroupID(Group);

    // title is the primary key, so REPLACE drops any earlier mapping for this title, including its
    // wildcard value. The new row has wildcard NULL and counts as an exact mapping until
    // ModifyGroupTitle sets it.
    QI=this.Prepare( @"INSERT OR REPLACE INTO group_map (title, ixDefinedGroups) 
						VALUES ($title, $groupid);" );
    QI.Bind( "$title", Title  );
    QI.Bind( "$groupid", destgroup );
    QI.Step();
    QI.Dispose();

    Q=this.Prepare( @"UPDATE defined_groups 
						SET lastpicked = $time 
						WHERE name = $group;" );
    Q.Bind("$group", Group);
    Q.Bind("$time",  DateTime.Now.Ticks);
    Q.Step();
    Q.Dispose();

	GroupsUpdated=DateTime.Now;
    ExitTransaction();
	

  }

  /// <summary>
  /// Assigns the group to every sample whose time lies between interval.Time and interval.End, both
  /// ends included. The group is created before the transaction if it is missing.
  /// </summary>
  public void MapInterval(Interval interval, string Group) {
    SqliteQuery Q=null;

    long groupid=GetDefinedGroupID(Group);

    Q=this.Prepare( @"UPDATE obs SET ixDefinedGroups = $groupid 
						WHERE time BETWEEN $start and $end;" );
    Q.Bind("$groupid", groupid);
    Q.Bind("$start", interval.Time.Ticks);
    Q.Bind("$end",   interval.End.Ticks);

    EnterTransaction( );
    Q.Step( );
    Q.Dispose( );

    Q=this.Prepare( @"UPDATE defined_groups 
					    SET lastpicked = $time 
						WHERE name = $group;" );
    Q.Bind("$group", Group);
    Q.Bind("$time", DateTime.Now.Ticks);
    Q.Step();
    Q.Dispose();

	GroupsUpdated=DateTime.Now;

    ExitTransaction();


  }

  /// <summary>
  /// Assigns the group to the single sample at the activity's exact tick value, and stamps the
  /// group's lastpicked.
  /// </summary>
  public void MapActivityTime(Activity activity, string Group) {
    SqliteQuery Q=null;

    long groupid=GetDefinedGroupID(Group);

    Q=this.Prepare( @"UPDATE obs SET ixDefinedGroups = $groupid 
						WHERE time = $time;" );
    Q.Bind("$groupid", groupid);
    Q.Bind("$time", activity.Time.Ticks);

    EnterTransaction( );
    Q.Step( );
    Q.Dispose( );

    Q=this.Prepare( @"UPDATE defined_groups 
					    SET lastpicked = $time 
						WHERE name = $group;" );
    Q.Bind("$group", Group);
    Q.Bind("$time", DateTime.Now.Ticks);
    Q.Step();
    Q.Dispose();

	GroupsUpdated=DateTime.Now;

    ExitTransaction();


  }

  /// <summary>
  /// Upsert of a case. If the row exists, UpdateCase overwrites its title, priority and active
  /// flag. A new row gets active from Open, and last_used stays NULL.
  /// </summary>
  public void AddCase(FBCase Case) {

    SqliteQuery QI, Q=null;

    Q=this.Prepare( @"SELECT title FROM fogbugz_cases 
						WHERE bugid = $bugid;" );
    Q.Bind("$bugid", Case.CaseNo);

 	EnterTransaction();

    if (Q.Step( )==Sqlite.ROW) {
      UpdateCase(Case);
    }
    else  
    {
      // add a new case
      QI=this.Prepare(@"INSERT INTO fogbugz_cases (bugid, title, active, priority) VALUES ($bugid, $title, $active, $priority);");
      QI.Bind( "$bugid",  Case.CaseNo  );
      QI.Bind( "$title",  Case.Title  );
      QI.Bind( "$priority",  Case.Priority  );
      if (Case.Open)
      {
        QI.Bind("$active", 1);
      }
      else
      {
        QI.Bind("$active", 0);
      }
      QI.Step();
      QI.Dispose();
    } 

    Q.Dispose();
    
    ExitTransaction();
    
  }

  /// <summary>
  /// Upsert by title only. For an existing row only a changed title is written, so priority and
  /// active are left alone. A new row gets active from its default of 1 and priority NULL.
  /// </summary>
  public void AddCase(long Case, string Title) {

    SqliteQuery QI, QU, Q = null;

    string temp=null;

    QU=null;
    QI=null;

    Q=this.Prepare( @"SELECT title FROM fogbugz_cases 
						WHERE bugid = $bugid;" );
    Q.Bind("$bugid", Case);

	EnterTransaction();

    if (Q.Step( )==Sqlite.ROW) {
      temp = Q.ColumnText(0);
      if(!temp.Equals(Title))
      {
	    QU=this.Prepare( @"UPDATE fogbugz_cases SET title = $title 
					 				WHERE bugid = $bugid;" );
        QU.Bind("$bugid", Case);
        QU.Bind("$title", Title);
        QU.Step();
     	QU.Dispose();
      }
    }
    else  
    {
      // add a new case
      QI=this.Prepare(@"INSERT INTO fogbugz_cases (bugid, title) VALUES ($bugid, $title);");
      QI.Bind( "$bugid",  Case  );
      QI.Bind( "$title",  Title  );
      QI.Step();
      QI.Dispose();
    } 

    Q.Dispose();
    
	ExitTransaction();

  }

  /// <summary>
  /// Returns null when the case number is not stored.
  /// </summary>
  public FBCase GetCase(long CaseNo) {
    SqliteQuery Q=null;
    FBCase retval=null;
    string titlestring=null;
    
    Q=this.Prepare( @"SELECT title, priority, active, last_used 			 
			 				FROM fogbugz_cases 
							WHERE bugid = $bugid;" );
    Q.Bind("$bugid", CaseNo);


    if (Q.Step( )==Sqlite.ROW) {
	  titlestring = Q.ColumnText(0);
      retval = new FBCase(CaseNo, titlestring);
      retval.Priority = Q.ColumnInt(1);

      if (Q.ColumnInt(2)==0)
      {
	    retval.Open = false;
      }
      else
      {
	    retval.Open = true;
      }

      retval.LastRef = Q.ColumnInt64(3);
      
    }
    Q.Dispose();
    
    return retval;
  }

  /// <summary>
  /// Overwrites title, priority and active for this case number. When no row exists, the UPDATE
  /// changes nothing.
  /// </summary>
  public void UpdateCase(FBCase Case) {

    SqliteQuery Q=null;

	EnterTransaction( );

    Q=this.Prepare( @"UPDATE fogbugz_cases SET title = $title, 
			 				priority = $priority, 
			 				active = $active 
			 				WHERE bugid = $bugid;" );
    Q.Bind("$bugid", Case.CaseNo);
    Q.Bind("$title", Case.Title);
    Q.Bind("$priority", Case.Priority);
    if (Case.Open)
    {
      Q.Bind("$active", 1);
    }
    else
    {
      Q.Bind("$active", 0);
    }
    Q.Step();
    Q.Dispose();
    
    ExitTransaction();
  }


  /// <summary>
  /// Defaults Upload to true, which stores fogbugzsubmitted 0 so the sample is queued for
  /// GetRecordsToUpload.
  /// </summary>
  public void SetCase(long ticks, long Case){
    
    SetCase(ticks, Case, true);

  }

  /// <summary>
  /// Upload false stores fogbugzsubmitted 1, so GetRecordsToUpload skips the sample.
  /// SetFogbugzInterval tags samples this way so they are not queued again.
  /// </summary>
  public void SetCase(long ticks, long Case, bool Upload){

    SqliteQuery Q=null;

    Q=this.Prepare( @"UPDATE obs SET fogbugzbugid = $case, 
						fogbugzsubmitted = $submitted 
						WHERE time = $time;" );

    Q.Bind( "$case", Case );
    Q.Bind( "$time", ticks );

    if (Upload)
    {
      Q.Bind( "$submitted", 0 );
    }
    else
    {
      Q.Bind( "$submitted", 1 );
    }

	EnterTransaction();
    Q.Step( );
    Q.Dispose( );

	ExitTransaction();
  }

  public void SetCase(Activity activity, long Case){

    SetCase(activity, Case, true);

  }

  /// <summary>
  /// Same as the tick overload, matched on the activity's exact tick value.
  /// </summary>
  public void SetCase(Activity activity, long Case, bool Upload){
    SqliteQuery Q=null;

    Q=this.Prepare( @"UPDATE obs SET fogbugzbugid = $case, 
					    fogbugzsubmitted = $submitted 
						WHERE time = $time;" );

    Q.Bind( "$case", Case );
    Q.Bind( "$time", activity.Time.Ticks );
    if (Upload)
    {
      Q.Bind( "$submitted", 0 );
    }
    else
    {
      Q.Bind( "$submitted", 1 );
    }

	EnterTransaction();
    Q.Step( );
    Q.Dispose( );
	ExitTransaction();

  }

  /// <summary>
  /// Tags every sample in the inclusive interval and always queues it for upload.
  /// </summary>
  public void SetCase(Interval interval, long Case){
    SqliteQuery Q=null;

    Q=this.Prepare( @"UPDATE obs SET fogbugzbugid = $case, 
						fogbugzsubmitted = 0 
						WHERE time BETWEEN $start and $end;" );
    Q.Bind( "$case", Case );
    Q.Bind( "$start", interval.Time.Ticks );
    Q.Bind( "$end", interval.End.Ticks );
    
    EnterTransaction();
    Q.Step( );
    Q.Dispose( );
    ExitTransaction();
  }

  /// <summary>
  /// Counts the samples tagged with this case in [Start, End). GROUP BY gives at most one row, and
  /// 0 is returned when there is none.
  /// </summary>
  public int GetCaseTime(long Case, DateTime Start, DateTime End) {
    SqliteQuery Q=null;

    int retval=0;

    Q=this.Prepare( @"SELECT fogbugzbugid, count(time) FROM obs 
						WHERE time >= $start 
						AND time < $end 
						AND fogbugzbugid = $case 
						GROUP BY fogbugzbugid;" );
    Q.Bind( "$start", Start.Ticks );
    Q.Bind( "$end",   End.Ticks   );
    Q.Bind( "$case", Case );

    if (Q.Step( )==Sqlite.ROW) 
    { 
      retval = Q.ColumnInt(1);
    }

    Q.Dispose( );

    return retval;
  }

  /// <summary>
  /// Renames a mapped title to the trimmed New; a blank New is rejected before any change.
  /// Afterwards wildcard holds the index of the first '*' or '#' in the new title, or NULL when
  /// there is none. For example, "Re: *" stores 4.
  /// </summary>
  public void ModifyGroupTitle(string Old, string New) {

    SqliteQuery Q=null;
    string trim_New=null;
    int starpos;

    char[] chars;
    string indicator=null;



    chars=null;
 
    trim_New = New.Trim();

    if (trim_New.Length==0)
    {
      throw new ArgumentException("Title cannot be null");
    }

    Q=this.Prepare( @"UPDATE group_map SET title = $new 
						WHERE title = $old;" );
    Q.Bind("$new", trim_New);
    Q.Bind("$old", Old);

    EnterTransaction();

    Q.Step();

    Q.Dispose();

    //need this for wildcarding
    indicator = "*#";
    chars = indicator.ToCharArray();

    // GetMappedGroup and GetWildcardMap sort wildcard rows by this position, highest first, so
    // patterns whose wildcard comes later are tried first.
    starpos = trim_New.IndexOfAny(chars);

    if (starpos!=-1)
    {
      Q=this.Prepare( @"UPDATE group_map SET wildcard = $pos 
						WHERE title = $new;" );
      Q.Bind("$new", trim_New);
      Q.Bind("$pos", starpos);
      Q.Step();
      Q.Dispose();
    }
    else
    {
      Q=this.Prepare( @"UPDATE group_map SET wildcard = NULL 
						WHERE title = $new;" );
      Q.Bind("$new", trim_New);
      Q.Step();
      Q.Dispose();
    }

	GroupsUpdated=DateTime.Now;
    ExitTransaction();


  }


  /// <summary>
  /// Writes 0 rather than NULL. No group has id 0, so the joins treat the sample as ungrouped, as
  /// GetObsForMap does.
  /// </summary>
  public void UnGroupTime(DateTime Time) {
    SqliteQuery Q=null;

    Q=this.Prepare( @"UPDATE obs SET ixDefinedGroups = 0 
						WHERE time = $time;" );
    Q.Bind("$time",  Time.Ticks);

    EnterTransaction();

    Q.Step();

    Q.Dispose();

    ExitTransaction();
  }

  /// <summary>
  /// Looks for an exact title mapping first. If there is none, it tries the wildcard mappings in
  /// descending wildcard position and takes the group of the first one whose WildcardMap.Match
  /// accepts the title. Returns null when nothing matches.
  /// </summary>
  public string GetMappedGroup( string Title ) {
    SqliteQuery Qw, Q=null;
    string retval=null;
    WildcardMap thismap=null;

    Q = this.Prepare( @"SELECT name FROM group_map, defined_groups 
						WHERE defined_groups.groupid = group_map.ixDefinedGroups 
						AND title = $title;" );
    Q.Bind("$title", Title);

    if (Q.Step( ) == Sqlite.ROW) {
      retval = Q.ColumnText(0);
    } 
    Q.Dispose( );

    if (retval==null)
    {
      Qw=this.Prepare( @"SELECT title, name FROM group_map, defined_groups 
			WHERE defined_groups.groupid = group_map.ixDefinedGroups 
                        AND wildcard NOT NULL 
                        ORDER BY WILDCARD DESC;" );

      // retval is tested first, so stepping stops as soon as a pattern matches.
      while (retval==null && Qw.Step( )==Sqlite.ROW)
      {
  
        thismap = new WildcardMap(Qw.ColumnText(0), Qw.ColumnText(1));
        if (thismap.Match(Title)) retval = thismap.Group;
      }
      Qw.Dispose( );
    }

    return retval;
  }


  /// <summary>
  /// Maps exact titles to group names. title is the primary key of group_map, so Hashtable.Add
  /// never meets a duplicate key.
  /// </summary>
  public Hashtable GetSpecificMap() {
    SqliteQuery Q=null;
    Hashtable map=null;
    string tempgroup;
    string temptitle;

    Q=this.Prepare( @"SELECT title, name FROM group_map, defined_groups 
			WHERE defined_groups.groupid = group_map.ixDefinedGroups and wildcard IS NULL;" );

    map = new Hashtable();

    while (Q.Step()==Sqlite.ROW) {
      temptitle = Q.ColumnText(0);
      tempgroup = Q.ColumnText(1);
      map.Add(temptitle, tempgroup);
    }
    
    Q.Dispose( );

    return map;
  }

  /// <summary>
  /// Uses the same order as GetMappedGroup's wildcard pass, so a caller can match titles in memory
  /// without querying for each one.
  /// </summary>
  public ArrayList GetWildcardMap() {
    SqliteQuery Q=null;
    ArrayList wildmap=null;

    Q=this.Prepare( @"SELECT title, name FROM group_map, defined_groups 
						WHERE defined_groups.groupid = group_map.ixDefinedGroups 
						AND wildcard NOT NULL 
						ORDER BY WILDCARD DESC;" );

    wildmap = new ArrayList();

    while (Q.Step()==Sqlite.ROW) {
      wildmap.Add(new WildcardMap(Q.ColumnText(0), Q.ColumnText(1)));
    }
    
    Q.Dispose( );

    return wildmap;
  }


  /// <summary>
  /// Returns null when the group does not exist; otherwise it wraps the timelimit and interval
  /// columns.
  /// </summary>
  public GroupLimitInfo GetGroupLimits(string Group) {
    SqliteQuery Q=null;

    GroupLimitInfo retval=null;


    Q=this.Prepare( @"SELECT timelimit, interval FROM defined_groups 
						WHERE name = $name;" );
    Q.Bind("$name", Group);
    
    if (Q.Step( ) != Sqlite.ROW) 
    {  
      retval=null;
    }
    else
    {
      retval = new GroupLimitInfo(Group, Q.ColumnInt(0), Q.ColumnInt(1));

    }

    Q.Dispose();

    return retval;
  }

  /// <summary>
  /// Renames the group in place, so its mappings and samples follow through the id. name is UNIQUE,
  /// so SQLite rejects renaming onto an existing group's name.
  /// </summary>
  public void ChangeGroup(string Old, string New) {
    SqliteQuery Q=null;

    Q=this.Prepare( @"UPDATE defined_groups 
						SET name = $new 
						WHERE name = $old;" );
    Q.Bind("$old", Old);
    Q.Bind("$new", New);

    EnterTransaction();

    Q.Step();

    Q.Dispose();

	GroupsUpdated=DateTime.Now;

    ExitTransaction();
  }

  /// <summary>
  /// The group's mappings are removed first; if any sample is still assigned to it, the transaction
  /// is undone and the exception thrown.
  /// </summary>
  public void DeleteGroup(string Group) {
    SqliteQuery Q=null;
    long groupid;

    EnterTransaction();
    // GetDefinedGroupID creates the group if the name is unknown; the final DELETE then removes it
    // again.
    groupid = GetDefinedGroupID(Group);

    Q=this.Prepare( @"DELETE FROM group_map 
						WHERE ixDefinedGroups = $group;" );
    Q.Bind("$group", groupid);
    Q.Step();
    Q.Dispose();

    Q=this.Prepare( @"SELECT time FROM obs 
						WHERE ixDefinedGroups = $group LIMIT 1;" );
    Q.Bind("$group", groupid);

    // LIMIT 1 is enough because only the existence of a sample matters.
    if (Q.Step( ) == Sqlite.ROW)
    {
      Q.Dispose();
      RollbackTransaction();
      throw new DatabaseError("Group could not be deleted - records are assigned by time to this group");
    }

    Q.Dispose();

    Q=this.Prepare( @"DELETE FROM defined_groups 
						WHERE name = $group;" );
    Q.Bind("$group", Group);
    Q.Step();
    Q.Dispose();

	GroupsUpdated=DateTime.Now;

    ExitTransaction();
  }

  /// <summary>
  /// Stamps lastpicked with the current ticks, which sets the order used by GetUserObs and
  /// GetDefinedGroups.
  /// </summary>
  public void UpdateGroupLastPicked(long Group) {
    SqliteQuery Q=null;

    Q=this.Prepare( @"UPDATE defined_groups 
					    SET lastpicked = $time 
						WHERE groupid = $group;" );
    Q.Bind("$group", Group);
    Q.Bind("$time",  DateTime.Now.Ticks);

    EnterTransaction();

    Q.Step();

    Q.Dispose();

    ExitTransaction();

  }

  /// <summary>
  /// Creates the group if it is missing, then stamps it by id inside the same outer transaction.
  /// </summary>
  public void UpdateGroupLastPicked(string Group) {
    
	EnterTransaction();

    long groupid = GetDefinedGroupID(Group);
    UpdateGroupLastPicked(groupid);

    ExitTransaction();

  }

  /// <summary>
  /// Stamps last_used with the current ticks, which sets GetAllCases' order. It has no effect if
  /// the case is not stored.
  /// </summary>
  public void UpdateCaseLastPicked(long Case) {
    SqliteQuery Q=null;

    Q=this.Prepare( @"UPDATE fogbugz_cases 
						SET last_used = $time 
						WHERE bugid = $bugid;" );
    Q.Bind("$bugid", Case);
    Q.Bind("$time",  DateTime.Now.Ticks);

    EnterTransaction();

    Q.Step();

    Q.Dispose();

    ExitTransaction();

  }

  /// <summary>
  /// Gives the interval one tagged sample per minute. It reads the stored samples from Start-11s to
  /// End+71s and ensures the case row exists. A cursor Time then walks in 60-second steps from
  /// Start+30s while it is before End. delta is the offset of the last matched sample from this
  /// grid, so the grid follows the real sampling phase. Every tag uses Upload false.
  /// </summary>
  public void SetFogbugzInterval(FBInterval Interval, MessageDelegate messageDelegate) {

    ActivityRecord activity=null;

    int i;
    long delta;
    DateTime Time;

	ArrayList activities=null;

    activities = GetRecords(Interval.Start.AddSeconds(-11), Interval.End.AddSeconds(71));

    AddCase(Interval.CaseNo, Interval.Title);

    delta=0;

    i=0;
    for (Time=Interval.Start.AddSeconds(30) ;Time<Interval.End; )
    {
        if (i<activities.Count)
        {
	        activity = (ActivityRecord)activities[i];

		    // A sample within ±41 seconds of Time+delta counts as this minute's sample. Example:
		    // with Time at S+30s and delta 0, a sample at S+35s matches, delta becomes 5s, and
		    // Time moves to S+90s.
		    if (Time.AddTicks(delta).AddSeconds(-41) <= activity.Time && activity.Time < Time.AddTicks(delta).AddSeconds(41))
		    {
		        //activity falls within this minute
		        SetCase(activity.Time.Ticks, Interval.CaseNo, false);
				delta = activity.Time.Ticks - Time.Ticks;
				i++;
                Time=Time.AddSeconds(60);
		    } 
		    else if (Time.AddSeconds(-41) > activity.Time)
		    {
		        //we're already past this time so we don't need to add any time
		        SetCase(activity.Time.Ticks, Interval.CaseNo, false);
                // A sample more than 41 seconds before Time is tagged and passed without using up
                // a minute, so samples sitting between grid slots are not lost.
                i++;
		    } 
		    else
		    {
		        // no activity for this minute - add one
		        try
		        {
		            // No sample fits this minute, so a filler sample titled Interval.Title is
		            // inserted at Time+delta. Continuing the example, if the next stored sample is
		            // at S+160s, a filler goes in at S+95s, and at the next step, S+150s+5s, the
		            // stored sample matches.
		            AddObs(Interval.Title, new DateTime(Time.Ticks + delta));
		            SetCase(Time.Ticks + delta, Interval.CaseNo, false);
			    }
		        catch(DuplicateObsException)
		        {
		           // AddObs refuses any time within 40 seconds of an existing sample. The delegate
		           // is told with flag true; without a delegate, the exception propagates.
		           if(messageDelegate!=null)
				   {
 		              messageDelegate("Duplicate time at "+new DateTime(Time.Ticks + delta).ToString(), true);
					  
				   } else {
				      throw;
				   }
		        }
		        Time=Time.AddSeconds(60);
		    }

        }
        else
        {
		    // The stored samples are used up, so every remaining minute up to End gets a filler
		    // sample.
		    try
		    {
		        AddObs(Interval.Title, new DateTime(Time.Ticks + delta));
		        SetCase(Time.Ticks + delta, Interval.CaseNo, false);

		    }
		    catch(DuplicateObsException)
		    {
		       if(messageDelegate!=null)
		       {
		          messageDelegate("Duplicate time at "+new DateTime(Time.Ticks + delta).ToString(), true);
			      
		       } else {
			      throw;
		       }
		    }
		    Time=Time.AddSeconds(60);
        }


    }
    
  
  
  }

  /// <summary>
  /// Deletes samples older than today at midnight minus Retain days, then removes windows and
  /// processes that no sample references any more. Returns only the number of samples deleted. The
  /// clamp keeps AddDays from going below DateTime.MinValue for very large Retain values; 9999 days
  /// is far inside that range.
  /// </summary>
  public int PurgeRecords() {
    SqliteQuery Q=null;

    int retention=Retain;
    int total;

    DateTime retentionDate;
    TimeSpan ts;



    ts = DateTime.Now.Subtract(DateTime.MinValue);
    retention = Math.Min(retention, ts.Days-1);
    retentionDate=DateTime.Today.AddDays(retention*-1);

    Q=this.Prepare( @"DELETE FROM obs 
						WHERE time < $limit;" );
    Q.Bind("$limit", retentionDate.Ticks );

	EnterTransaction();

    Q.Step();

    total = Q.Changes;
    Q.Dispose();

	// COUNT(ixWindow) counts only joined samples, so a window with none gets 0 and is deleted. The
	// get-or-create lookups recreate it if it is seen again.
	Q = this.Prepare(@"DELETE FROM windows WHERE windowid IN 
							(SELECT windowid FROM 
								(SELECT windowid, COUNT(ixWindow) AS nObs 
									FROM windows LEFT OUTER JOIN obs ON windowid = ixWindow 
									GROUP BY windowid) 
								WHERE nObs = 0);");
	Q.Step();
	Q.Dispose();


	Q = this.Prepare(@"DELETE FROM processes WHERE processid IN 
							(SELECT processid FROM 
								(SELECT processid, COUNT(ixProcesses) AS nObs 
									FROM processes LEFT OUTER JOIN obs ON processid = ixProcesses 
									GROUP BY processid) 
								WHERE nObs = 0);");
	Q.Step();
	Q.Dispose();


    ExitTransaction(); 


    return total;
  }

  /// <summary>
  /// Returns the number of samples currently stored.
  /// </summary>
  public int ObsCount {
    get {
      SqliteQuery Q=null;
      Q=this.Prepare( @"SELECT COUNT(*) FROM obs;" );
      int retval = 0;

      if (Q.Step()==Sqlite.ROW)
      {
        retval = Q.ColumnInt(0);
      }

      Q.Dispose( );
      return retval;
    }
  }

  public int Retain {
    get {
      SqliteQuery Q=null;
      // Any value stored by the setter replaces this default; PurgeRecords and Init read it.
      int retval = 9999;   //if not found, retain 9999 days - effectively indefinite
      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'retain';" );

      if (Q.Step()==Sqlite.ROW)
	{
	  retval=Q.ColumnInt(0);
	} 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;

      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('retain', $retain);" );
      Q.Bind("$retain", value);

	    EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	    ExitTransaction();

    }
  }

  /// <summary>
  /// The flag Init uses so that the one-time retention raise runs only once; it is 0 when absent.
  /// </summary>
  public int RetainExtended {
    get {
      SqliteQuery Q=null;
      int retval = 0;
      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'retainextended';" );

      if (Q.Step()==Sqlite.ROW)
	{
		    retval=Q.ColumnInt(0);
	} 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;

      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('retainextended', $retainextended);" );
      Q.Bind("$retainextended", value);

	    EnterTransaction( );

      Q.Step( );
      Q.Dispose( );
	    ExitTransaction();
    }
  }

  /// <summary>
  /// Returns 2 when the 'grouplevel' row is absent.
  /// </summary>
  public int GroupLevel {
    get {
      SqliteQuery Q=null;
      int retval = 2; 
      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'grouplevel';" );

      if (Q.Step()==Sqlite.ROW) {
	    retval=Q.ColumnInt(0);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('grouplevel', $level);" );
      Q.Bind("$level", value);

	  EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	  ExitTransaction();
    }
  }

  /// <summary>
  /// Returns 1 when the 'timeformat' row is absent.
  /// </summary>
  public int TimeFormat {
    get {
      SqliteQuery Q=null;
      int retval = 1; 
      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'timeformat';" );

      if (Q.Step()==Sqlite.ROW) {
	    retval=Q.ColumnInt(0);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('timeformat', $format);" );
      Q.Bind("$format", value);

	  EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	  ExitTransaction();
    }
  }

  /// <summary>
  /// Returns 60 when the 'pausednotify' row is absent.
  /// </summary>
  public int PausedNotify {
    get {
      SqliteQuery Q=null;
      int retval = 60; 
      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'pausednotify';" );

      if (Q.Step()==Sqlite.ROW) {
	    retval=Q.ColumnInt(0);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('pausednotify', $minutes);" );
      Q.Bind("$minutes", value);

	  EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	  ExitTransaction();
    }
  }

  /// <summary>
  /// Returns 60 when the 'pausednotifyinterval' row is absent.
  /// </summary>
  public int PausedNotifyInterval {
    get {
      SqliteQuery Q=null;
      int retval = 60; 
      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'pausednotifyinterval';" );

      if (Q.Step()==Sqlite.ROW) {
	    retval=Q.ColumnInt(0);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('pausednotifyinterval', $minutes);" );
      Q.Bind("$minutes", value);

	  EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	  ExitTransaction();
    }
  }

  /// <summary>
  /// The getter maps 0 to TSButtonStates.Unchecked and any other value to Checked. The setter
  /// stores whatever integer it is given.
  /// </summary>
  public int PauseUserActivities {
    get {
      SqliteQuery Q=null;
      int retval;
      int pauseActivities=0; 
      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'pauseuseractivities';" );

      if (Q.Step()==Sqlite.ROW) {
	    pauseActivities=Q.ColumnInt(0);
	  } 
      Q.Dispose( );

      if (pauseActivities == 0){
        retval = (int)TSButtonStates.Unchecked;
      } else {
        retval = (int)TSButtonStates.Checked;
      }

      return retval;
    }
    set {
      SqliteQuery Q=null;
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('pauseuseractivities', $pause);" );
      Q.Bind("$pause", value);

	  EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	  ExitTransaction();
    }
  }
  /// <summary>
  /// Stored as ticks. Returns DateTime.MinValue until a group-changing method writes it for the
  /// first time.
  /// </summary>
  public DateTime GroupsUpdated {

    get {
      SqliteQuery Q=null;
      long ticks;
      DateTime retval = DateTime.MinValue; 

      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'groupsupdated';" );

      if (Q.Step()==Sqlite.ROW) {
	    ticks=Q.ColumnInt64(0);
	    retval=new DateTime(ticks);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;

      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('groupsupdated', $groupsupdated);" );
      Q.Bind("$groupsupdated", value.Ticks);

	  EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	  ExitTransaction();
    }
  }

  /// <summary>
  /// Stored as 1 or 0. Reads false when absent.
  /// </summary>
  public bool FogBugzActive {
    get {
      SqliteQuery Q=null;
      bool retval = false; 

      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'fogbugzactive';" );

      if (Q.Step()==Sqlite.ROW) {
	    if(Q.ColumnInt(0)==0)
	    {
	      retval=false;
	    }
	    else
	    {
	      retval=true;
	    }
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;

      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('fogbugzactive', $active);" );
      if(value)
      {
        Q.Bind("$active", 1);
      }
      else
      {
        Q.Bind("$active", 0);
      }

	  EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

	  ExitTransaction();
    }
  }

  /// <summary>
  /// Deletes the stored token in the same transaction, so FogBugzToken reads null until a new token
  /// is saved. Reads empty when absent.
  /// </summary>
  public string FogBugzURL {
    get {
      SqliteQuery Q=null;
      string retval = String.Empty;

      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'fogbugzURL';" );

      if (Q.Step()==Sqlite.ROW) {
	    retval=Q.ColumnText(0);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;

      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('fogbugzURL', $value);" );
      Q.Bind("$value", value);
      EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

      DeleteFogBugzToken( );

      ExitTransaction();
    }
  }

  /// <summary>
  /// Like FogBugzURL, storing a user name also deletes the token.
  /// </summary>
  public string FogBugzUser {
    get {
      SqliteQuery Q=null;
      string retval = String.Empty;

      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'fogbugzUser';" );

      if (Q.Step()==Sqlite.ROW) {
	    retval=Q.ColumnText(0);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('fogbugzUser', $value);" );
      Q.Bind("$value", value);
      EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

      DeleteFogBugzToken( );

      ExitTransaction();
    }
  }

  /// <summary>
  /// Written with BindPasswd and read back with ColumnPasswd, so any transformation of the value
  /// happens in SqliteQuery. Changing it leaves the token in place. Reads empty when absent.
  /// </summary>
  public string FogBugzPassword {
    get {
      SqliteQuery Q=null;
      string retval = String.Empty;

      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'fogbugzPassword';" );

      if (Q.Step()==Sqlite.ROW) {
	    retval=Q.ColumnPasswd(0);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('fogbugzPassword', $value);" );
      Q.BindPasswd("$value", value);
      EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

      ExitTransaction();
    }
  }

  /// <summary>
  /// Unlike the other text settings, returns null when absent; the URL and user setters rely on
  /// that by deleting the row.
  /// </summary>
  public string FogBugzToken {
    get {
      SqliteQuery Q=null;
      string retval = null;

      Q=this.Prepare( @"SELECT value FROM settings 
						WHERE setting = 'fogbugzToken';" );

      if (Q.Step()==Sqlite.ROW) {
	    retval=Q.ColumnPasswd(0);
	  } 

      Q.Dispose( );

      return retval;
    }
    set {
      SqliteQuery Q=null;
      Q=this.Prepare( @"INSERT OR REPLACE INTO settings (setting, value) 
						VALUES ('fogbugzToken', $value);" );
      Q.BindPasswd("$value", value);
      EnterTransaction( );

      Q.Step( );
      Q.Dispose( );

      ExitTransaction();
    }
  }


  public void DeleteFogBugzToken() {
    SqliteQuery Q=null;
    Q=this.Prepare( @"DELETE FROM settings 
						WHERE setting = 'fogbugzToken';" );

    EnterTransaction();
    Q.Step();
    Q.Dispose();
    ExitTransaction();
  }

  /// <summary>
  /// Hides the base Filename. The setter creates the folder of the path if needed, then hands the
  /// path to SqliteDb.Init.
  /// </summary>
  public static new string Filename {
    get {
      return SqliteDb.Filename;
    }
    set {
      FileInfo f=null;
      f=new FileInfo(value);
      Directory.CreateDirectory (f.DirectoryName);
      SqliteDb.Init( value );
    }
  }

  /// <summary>
  /// Builds the path under the local application data folder. It does not create the folder or the
  /// file.
  /// </summary>
  public static string DefaultDB {
    get {
      string dir;
      string fn=null;

      dir=Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      dir=dir + "\\TimeSprite";

      fn = dir + "\\time.db";
      
      return fn;
    }
  }

  /// <summary>
  /// Must equal the last UserVersion that Init's upgrade steps set. A new schema step needs both a
  /// new block in Init and a higher number here.
  /// </summary>
  public static int CurrentVersion {
    get {
      return 5;
    }
  }


  /// <summary>
  /// True when any sample lies within 40 seconds either side, with both ends included. For example,
  /// with a sample at T, a new sample at T+40s counts as a duplicate but one at T+41s does not.
  /// </summary>
  bool CheckDuplicateObs(DateTime Time)
  {
    SqliteQuery Q=null;
    int tolerance = 40;
    DateTime tstart, tend;
    bool retval;

	tstart=Time.AddSeconds(tolerance*-1);
	tend=Time.AddSeconds(tolerance);

    Q=this.Prepare(@"SELECT time FROM obs 
						WHERE time BETWEEN $start and $end;");
    Q.Bind("$start", tstart.Ticks);
    Q.Bind("$end", tend.Ticks);

    if (Q.Step( )==Sqlite.ROW)
    {
      retval=true;
    }
    else 
    {
      retval=false;
    }

    Q.Dispose( );

    return retval;
  }
  
  /// <summary>
  /// Suppresses finalization, then releases the connection through Dispose.
  /// </summary>
  public void Close() {
      GC.SuppressFinalize(this);
      Dispose();
  }
}
