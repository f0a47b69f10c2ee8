/*
 * Connects a Crestron SIMPL+ module to a CLinkSPlus object held in G_ATV, so that the module's
 * signals drive that object and its results reach the module's outputs. Digital and serial inputs
 * are bound to handlers that forward each event as one G_ATV call. Navigation and power-style
 * buttons send 1 on press, wait while the input stays high, then send 0. In the other direction,
 * G_ATV calls back into three public methods, which copy its flags, app names and current text
 * onto outputs. LogosSimplSharpInitialize creates G_ATV, LogosSplusInitialize builds and binds the
 * signals, and FunctionMain attaches the callbacks and may start the connection from the AUTOINIT
 * parameter.
 */
using System;
using Crestron;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp;

namespace UserModule_APPLE_TV_CLIENT__ZENVATIX__V4_02
{
    /// <summary>
    /// Every input handler follows the same shape: cast the event argument, start an execution
    /// context, make one or more G_ATV calls, route any exception to ObjectCatchHandler, run
    /// ObjectFinallyHandler in all cases, and return this.
    /// </summary>
    public class UserModuleClass_APPLE_TV_CLIENT__ZENVATIX__V4_02 : SplusObject
    {
        /// <summary>
        /// The NVRAM structure declares no members, so the module keeps nothing in non-volatile
        /// memory; LogosSplusInitialize still builds it and assigns it to NVRAM.
        /// </summary>
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {

            public SplusNVRAM( SplusObject __caller__ ) : base(__caller__) { }
            
            
            
            
            
        }
        
		/// <summary>
		/// Static, so one instance is shared by every module instance in the process.
		/// </summary>
		private static CCriticalSection g_criticalSection = new CCriticalSection();
		/// <summary>
		/// Wraps CEvent so each bool result comes back as 1 or 0 and can be used as an integer
		/// truth value; Wait passes its timeout in milliseconds straight to the base class.
		/// </summary>
		public class __CEvent__ : CEvent
		{
			public __CEvent__() {}
			public void Close() { base.Close(); }
			public int Reset() { return base.Reset() ? 1 : 0; }
			public int Set() { return base.Set() ? 1 : 0; }
			public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
		}
		/// <summary>
		/// Same bool-to-integer wrapping as the event class, applied to CMutex; ReleaseMutex and
		/// Close forward to the base unchanged.
		/// </summary>
		public class __CMutex__ : CMutex
		{
			public __CMutex__() {}
			public void Close() { base.Close(); }
			public void ReleaseMutex() { base.ReleaseMutex(); }
			public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
		}
		/// <summary>
		/// Digital input slots 0 to 15; LogosSplusInitialize uses each number both to build the
		/// input and as its key in m_DigitalInputList, so the values must stay unique within this
		/// group.
		/// </summary>
		private const uint MANUALINITIALISE__DigitalInput__ = 0;
		private const uint RESETCONNECTION__DigitalInput__ = 1;
		private const uint ENABLEDEBUG__DigitalInput__ = 2;
		private const uint NAVUP__DigitalInput__ = 3;
		private const uint NAVDOWN__DigitalInput__ = 4;
		private const uint NAVLEFT__DigitalInput__ = 5;
		private const uint NAVRIGHT__DigitalInput__ = 6;
		private const uint NAVSELECT__DigitalInput__ = 7;
		private const uint NAVMENU__DigitalInput__ = 8;
		private const uint NAVTV__DigitalInput__ = 9;
		private const uint SCREENSAVER__DigitalInput__ = 10;
		private const uint SLEEP__DigitalInput__ = 11;
		private const uint WAKE__DigitalInput__ = 12;
		private const uint PLAYPAUSE__DigitalInput__ = 13;
		private const uint GETINPUTTEXT__DigitalInput__ = 14;
		private const uint CLEARINPUTTEXT__DigitalInput__ = 15;
		/// <summary>
		/// Serial input slots have their own numbering, which also starts at 0.
		/// </summary>
		private const uint TEXTENTRY__DOLLAR____AnalogSerialInput__ = 0;
		private const uint LAUNCHAPPBYNAME__DOLLAR____AnalogSerialInput__ = 1;
		/// <summary>
		/// Digital output slots 0 to 7, numbered separately from the inputs.
		/// </summary>
		private const uint CONFIGLOADED__DigitalOutput__ = 0;
		private const uint TRIALMODEACTIVE__DigitalOutput__ = 1;
		private const uint LICENCEKEYOK__DigitalOutput__ = 2;
		private const uint APPLETVFOUND__DigitalOutput__ = 3;
		private const uint APPLETVCONNECTED__DigitalOutput__ = 4;
		private const uint APPLETVVERIFIED__DigitalOutput__ = 5;
		private const uint APPLETVSESSIONACTIVE__DigitalOutput__ = 6;
		private const uint INPUTTEXTFOCUS__DigitalOutput__ = 7;
		/// <summary>
		/// Serial output slot 0 holds the current text; the app name outputs follow it.
		/// </summary>
		private const uint CURRENTTEXT__DOLLAR____AnalogSerialOutput__ = 0;
		/// <summary>
		/// Base slot for the app name block: LogosSplusInitialize adds 0 to 99 to it, so the names
		/// fill serial output slots 1 to 100 and the block must not overlap CURRENTTEXT$ at 0.
		/// </summary>
		private const uint APPNAME__AnalogSerialOutput__ = 1;
		/// <summary>
		/// Parameter slots are keyed in m_ParameterList, separate from the signal lists.
		/// </summary>
		private const uint APPLETVNAME__Parameter__ = 10;
		private const uint AUTOINIT__Parameter__ = 11;
		DigitalInput MANUALINITIALISE;
		DigitalInput RESETCONNECTION;
		DigitalInput ENABLEDEBUG;
		DigitalInput NAVUP;
		DigitalInput NAVDOWN;
		DigitalInput NAVLEFT;
		DigitalInput NAVRIGHT;
		DigitalInput NAVSELECT;
		DigitalInput NAVMENU;
		DigitalInput NAVTV;
		DigitalInput SCREENSAVER;
		DigitalInput SLEEP;
		DigitalInput WAKE;
		DigitalInput PLAYPAUSE;
		DigitalInput GETINPUTTEXT;
		DigitalInput CLEARINPUTTEXT;
		StringInput TEXTENTRY__DOLLAR__;
		StringInput LAUNCHAPPBYNAME__DOLLAR__;
		DigitalOutput CONFIGLOADED;
		DigitalOutput TRIALMODEACTIVE;
		DigitalOutput LICENCEKEYOK;
		DigitalOutput APPLETVFOUND;
		DigitalOutput APPLETVCONNECTED;
		DigitalOutput APPLETVVERIFIED;
		DigitalOutput APPLETVSESSIONACTIVE;
		DigitalOutput INPUTTEXTFOCUS;
		StringOutput CURRENTTEXT__DOLLAR__;
		/// <summary>
		/// One-based array of 100 outputs: APPNAME[1] to APPNAME[100] are the valid indexes, and
		/// ONUPDATEAPPLIST writes the names into them in order.
		/// </summary>
		InOutArray<StringOutput> APPNAME;
		 StringParameter APPLETVNAME;
		 UShortParameter AUTOINIT;
		/// <summary>
		/// Created in LogosSimplSharpInitialize; every handler and callback in this class
		/// dereferences it without a null check, so it must exist before any input event fires.
		/// </summary>
		Zenvatix.SimplSharp.CompanionLink.CLinkSPlus G_ATV;
		SplusNVRAM _SplusNVRAM;
		/// <summary>
		/// Calls Initialise with the APPLETVNAME parameter, the same call FunctionMain makes when
		/// AUTOINIT is 1, so a push after auto start repeats Initialise with the same name.
		/// </summary>
		object MANUALINITIALISE_OnPush_0 ( Object __EventInfo__ )
		
		    {
		    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
		    try
		    {
		    // Sets up the SIMPL+ execution context for this event; the matching
		    // ObjectFinallyHandler in the finally block runs whether or not the G_ATV call throws.
		    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
		    
			
			__context__.SourceCodeLine = 110;
			 // The parameter is converted to a .NET string, so G_ATV receives a plain string and
			 // not the Crestron string object.
			 G_ATV . Initialise ( APPLETVNAME  .ToSimplSharpString() ) ; 
			
			
		    }
		    catch(Exception e) { ObjectCatchHandler(e); }
		    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
		    return this;
		    
		}
		
	/// <summary>
	/// A single forward with no arguments; what resetting does is left entirely to
	/// G_ATV.ResetConnection.
	/// </summary>
	object RESETCONNECTION_OnPush_1 ( Object __EventInfo__ )
	
	    {
	    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
	    try
	    {
	    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
	    
		
		__context__.SourceCodeLine = 111;
		 G_ATV . ResetConnection ( ) ; 
		
		
	    }
	    catch(Exception e) { ObjectCatchHandler(e); }
	    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
	    return this;
	    
	}
	
/// <summary>
/// ENABLEDEBUG is level-driven: the push handler sets DebugIsOn to 1 and the release handler below
/// clears it, so debug stays on only while the input is held high.
/// </summary>
object ENABLEDEBUG_OnPush_2 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 112;
		 // DebugIsOn takes a ushort, so the flag is written as 1 or 0, not as a bool.
		 G_ATV . DebugIsOn = (ushort) ( 1 ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Clears DebugIsOn; without this release handler debug output would stay on after the input drops.
/// </summary>
object ENABLEDEBUG_OnRelease_3 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 113;
		 G_ATV . DebugIsOn = (ushort) ( 0 ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Press-and-hold pattern shared by the nine button handlers from here through PLAYPAUSE: send 1 on
/// the rising edge, poll the input until it goes low, then send 0. G_ATV therefore sees one press
/// and one release per hold, however long it lasts.
/// </summary>
object NAVUP_OnPush_4 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 115;
		 // Sent at once on the rising edge, before the wait loop starts.
		 G_ATV . Up ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 115;
		// Reads the live input value on each pass; if the input is already low, the body never
		// runs and the release call follows the press call at once.
		while ( Functions.TestForTrue  ( ( NAVUP  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 115;
			// Functions.Delay counts in hundredths of a second, so the input is checked about
			// every 10 ms; for example, a half-second hold gives about 50 passes before the
			// release call is sent.
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 115;
			}
		
		__context__.SourceCodeLine = 115;
		 // Sent after the input goes low; an exception in the loop skips it and goes to
		 // ObjectCatchHandler, so no release reaches G_ATV in that case.
		 G_ATV . Up ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Down and polling NAVDOWN.
/// </summary>
object NAVDOWN_OnPush_5 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 116;
		 G_ATV . Down ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 116;
		while ( Functions.TestForTrue  ( ( NAVDOWN  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 116;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 116;
			}
		
		__context__.SourceCodeLine = 116;
		 G_ATV . Down ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Left and polling NAVLEFT.
/// </summary>
object NAVLEFT_OnPush_6 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 117;
		 G_ATV . Left ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 117;
		while ( Functions.TestForTrue  ( ( NAVLEFT  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 117;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 117;
			}
		
		__context__.SourceCodeLine = 117;
		 G_ATV . Left ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Right and polling NAVRIGHT.
/// </summary>
object NAVRIGHT_OnPush_7 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 118;
		 G_ATV . Right ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 118;
		while ( Functions.TestForTrue  ( ( NAVRIGHT  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 118;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 118;
			}
		
		__context__.SourceCodeLine = 118;
		 G_ATV . Right ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Select and polling NAVSELECT.
/// </summary>
object NAVSELECT_OnPush_8 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 119;
		 G_ATV . Select ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 119;
		while ( Functions.TestForTrue  ( ( NAVSELECT  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 119;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 119;
			}
		
		__context__.SourceCodeLine = 119;
		 G_ATV . Select ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Menu and polling NAVMENU.
/// </summary>
object NAVMENU_OnPush_9 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 120;
		 G_ATV . Menu ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 120;
		while ( Functions.TestForTrue  ( ( NAVMENU  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 120;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 120;
			}
		
		__context__.SourceCodeLine = 120;
		 G_ATV . Menu ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Tv and polling NAVTV.
/// </summary>
object NAVTV_OnPush_10 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 121;
		 G_ATV . Tv ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 121;
		while ( Functions.TestForTrue  ( ( NAVTV  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 121;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 121;
			}
		
		__context__.SourceCodeLine = 121;
		 G_ATV . Tv ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Screensaver and polling SCREENSAVER.
/// </summary>
object SCREENSAVER_OnPush_11 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 127;
		 G_ATV . Screensaver ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 127;
		while ( Functions.TestForTrue  ( ( SCREENSAVER  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 127;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 127;
			}
		
		__context__.SourceCodeLine = 127;
		 G_ATV . Screensaver ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Sleep and polling SLEEP.
/// </summary>
object SLEEP_OnPush_12 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 129;
		 G_ATV . Sleep ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 129;
		while ( Functions.TestForTrue  ( ( SLEEP  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 129;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 129;
			}
		
		__context__.SourceCodeLine = 129;
		 G_ATV . Sleep ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.Wake and polling WAKE.
/// </summary>
object WAKE_OnPush_13 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 130;
		 G_ATV . Wake ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 130;
		while ( Functions.TestForTrue  ( ( WAKE  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 130;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 130;
			}
		
		__context__.SourceCodeLine = 130;
		 G_ATV . Wake ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Same hold pattern as NAVUP, using G_ATV.PlayPause and polling PLAYPAUSE.
/// </summary>
object PLAYPAUSE_OnPush_14 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 132;
		 G_ATV . PlayPause ( (ushort) ( 1 ) ) ; 
		__context__.SourceCodeLine = 132;
		while ( Functions.TestForTrue  ( ( PLAYPAUSE  .Value)  ) ) 
			{
			__context__.SourceCodeLine = 132;
			Functions.Delay (  (int) ( 1 ) ) ; 
			__context__.SourceCodeLine = 132;
			}
		
		__context__.SourceCodeLine = 132;
		 G_ATV . PlayPause ( (ushort) ( 0 ) ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Only issues the request; any text that comes back reaches CURRENTTEXT$ and INPUTTEXTFOCUS later,
/// through ONUPDATECURRENTTEXT when G_ATV invokes it.
/// </summary>
object GETINPUTTEXT_OnPush_15 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 140;
		 G_ATV . GetInputText ( ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Uses the same G_ATV.TextEntry call as the TEXTENTRY$ change handler, but passes a literal empty
/// argument instead of the input's value.
/// </summary>
object CLEARINPUTTEXT_OnPush_16 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 141;
		 G_ATV . TextEntry ( "" ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Fires on every change of TEXTENTRY$ and forwards the whole current value, up to the
/// 128-character capacity set in LogosSplusInitialize, not only the newly added characters.
/// </summary>
object TEXTENTRY__DOLLAR___OnChange_17 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 143;
		 G_ATV . TextEntry ( TEXTENTRY__DOLLAR__ .ToSimplSharpString() ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Forwards the whole name string, whose input holds up to 100 characters; what G_ATV does with a
/// name it cannot match is decided inside LaunchAppByName.
/// </summary>
object LAUNCHAPPBYNAME__DOLLAR___OnChange_18 ( Object __EventInfo__ )
{
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
    SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
    
		
		__context__.SourceCodeLine = 145;
		 G_ATV . LaunchAppByName ( LAUNCHAPPBYNAME__DOLLAR__ .ToSimplSharpString() ) ; 
		
		
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Callback registered as G_ATV.UpdateClientStatus in FunctionMain, so G_ATV decides when it runs.
/// On each call it refreshes all seven status outputs from G_ATV's current properties, so the
/// outputs follow the latest state rather than being toggled one by one.
/// </summary>
public void ONUPDATECLIENTSTATUS ( ) 
    { 
    // There is no catch here, unlike the input handlers: an exception thrown while reading G_ATV
    // passes back to the code that invoked the callback, after ObjectFinallyHandler has run.
    try
    {
    SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
    
    __context__.SourceCodeLine = 149;
    // Each property is cast to ushort and written as the output level; the seven outputs are
    // updated in the order shown, not all at once.
    CONFIGLOADED  .Value = (ushort) ( G_ATV.ConfigIsLoaded ) ; 
    __context__.SourceCodeLine = 150;
    TRIALMODEACTIVE  .Value = (ushort) ( G_ATV.InTrialMode ) ; 
    __context__.SourceCodeLine = 151;
    LICENCEKEYOK  .Value = (ushort) ( G_ATV.LicenceKeyIsOk ) ; 
    __context__.SourceCodeLine = 152;
    APPLETVFOUND  .Value = (ushort) ( G_ATV.AppleTvFound ) ; 
    __context__.SourceCodeLine = 153;
    APPLETVCONNECTED  .Value = (ushort) ( G_ATV.AppleTvConnected ) ; 
    __context__.SourceCodeLine = 154;
    APPLETVVERIFIED  .Value = (ushort) ( G_ATV.AppleTvVerified ) ; 
    __context__.SourceCodeLine = 155;
    APPLETVSESSIONACTIVE  .Value = (ushort) ( G_ATV.AppleTvSessionActive ) ; 
    
    
    }
    finally { ObjectFinallyHandler( ); }
    }
    
/// <summary>
/// Callback registered as G_ATV.UpdateAppList. It copies the first names from G_ATV's list into
/// APPNAME, up to 100 of them. Outputs beyond the current list size are not written, so they keep
/// whatever this method put there on an earlier call.
/// </summary>
public void ONUPDATEAPPLIST ( ) 
    { 
    // Local buffer with a capacity of 100 characters; each name passes through it before reaching
    // its output.
    CrestronString THISAPP = new CrestronString( CrestronStringEncoding.eEncodingASCII, 100, this );
    ushort X = 0;
    ushort APPS = 0;
    
    try
    {
    SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
    
    __context__.SourceCodeLine = 162;
    // Clamped to 100 because APPNAME has exactly 100 entries; for example, a list of 130 apps
    // fills APPNAME[1] to APPNAME[100] and leaves the rest out, and an empty list gives 0, so the
    // loop below never runs.
    APPS = (ushort) ( Functions.Min( 100, G_ATV.GetAppListSize ) ) ; 
    __context__.SourceCodeLine = 163;
    ushort __FN_FORSTART_VAL__1 = (ushort) ( 1 ) ;
    ushort __FN_FOREND_VAL__1 = (ushort)APPS; 
    int __FN_FORSTEP_VAL__1 = (int)1; 
    // With a step of +1 the condition reduces to 1 <= X <= APPS. For APPS = 3 it visits X = 1, 2,
    // 3, and for APPS = 0 the first test fails at once.
    for ( X  = __FN_FORSTART_VAL__1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (X  >= __FN_FORSTART_VAL__1) && (X  <= __FN_FOREND_VAL__1) ) : ( (X  <= __FN_FORSTART_VAL__1) && (X  >= __FN_FOREND_VAL__1) ) ; X  += (ushort)__FN_FORSTEP_VAL__1) 
        { 
        __context__.SourceCodeLine = 165;
        // G_ATV indexes its list from zero while APPNAME starts at one, hence X - 1: for example,
        // X = 1 reads entry 0 and writes it to APPNAME[1].
        THISAPP  .UpdateValue ( G_ATV . GetAppName ( (ushort)( (X - 1) ) ) . ToString ()  ) ; 
        __context__.SourceCodeLine = 166;
        ((Crestron.Logos.SplusObjects.StringOutput)APPNAME[ X ]).UpdateValue ( THISAPP  ) ; 
        __context__.SourceCodeLine = 163;
        } 
    
    
    }
    finally { ObjectFinallyHandler( ); }
    }
    
/// <summary>
/// Callback registered as G_ATV.UpdateCurrentText; it mirrors G_ATV's text and focus flag onto the
/// outputs, typically after a GETINPUTTEXT request.
/// </summary>
public void ONUPDATECURRENTTEXT ( ) 
    { 
    try
    {
    SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
    
    __context__.SourceCodeLine = 172;
    // Writes the text first and then the focus flag, so a consumer that reacts to INPUTTEXTFOCUS
    // already sees the new CURRENTTEXT$ value.
    CURRENTTEXT__DOLLAR__  .UpdateValue ( G_ATV . GetCurrentText  ) ; 
    __context__.SourceCodeLine = 173;
    INPUTTEXTFOCUS  .Value = (ushort) ( G_ATV.GetTextFocus ) ; 
    
    
    }
    finally { ObjectFinallyHandler( ); }
    }
    
/// <summary>
/// Start-up entry point. It attaches the three callbacks, then optionally starts the connection.
/// Like the other callbacks, it relies on G_ATV having been created in LogosSimplSharpInitialize.
/// </summary>
public override object FunctionMain (  object __obj__ ) 
    { 
    try
    {
    SplusExecutionContext __context__ = SplusFunctionMainStartCode();
    
    
    __context__.SourceCodeLine = 182;
    // Each callback is assigned before the optional Initialise below, so any update G_ATV raises
    // while starting already has a method to land in.
    G_ATV.UpdateClientStatus = new Zenvatix.SimplSharp.CompanionLink.CLinkSPlus.SPlusCallback( ONUPDATECLIENTSTATUS ); 
    __context__.SourceCodeLine = 183;
    G_ATV.UpdateAppList = new Zenvatix.SimplSharp.CompanionLink.CLinkSPlus.SPlusCallback( ONUPDATEAPPLIST ); 
    __context__.SourceCodeLine = 184;
    G_ATV.UpdateCurrentText = new Zenvatix.SimplSharp.CompanionLink.CLinkSPlus.SPlusCallback( ONUPDATECURRENTTEXT ); 
    __context__.SourceCodeLine = 185;
    // Only the exact value 1 starts the driver automatically; 0 or any other value leaves the
    // start to a MANUALINITIALISE push.
    if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( AUTOINIT  .Value == 1 ) ))  ) 
        {
        /* This initialises the driver */ 
        __context__.SourceCodeLine = 187;
        // Same call as the MANUALINITIALISE handler, using the APPLETVNAME parameter as the target
        // name.
        G_ATV . Initialise ( APPLETVNAME  .ToSimplSharpString() ) ; 
        }
    
    
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( ); }
    return __obj__;
    }
    
    /// <summary>
    /// Builds every signal and parameter object, registers each in its list under its slot
    /// constant, and binds the event handlers. Slot numbers come from the constants at the top of
    /// the class, so a changed constant moves the signal.
    /// </summary>
    public override void LogosSplusInitialize()
    {
    // Sets InitialParametersClass.ResolveHostName from a SocketInfo created for this module.
    SocketInfo __socketinfo__ = new SocketInfo( 1, this );
    InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
    // Created before the signals; it is filled and assigned to NVRAM only at the end of this
    // method.
    _SplusNVRAM = new SplusNVRAM( this );
    
    MANUALINITIALISE = new Crestron.Logos.SplusObjects.DigitalInput( MANUALINITIALISE__DigitalInput__, this );
    m_DigitalInputList.Add( MANUALINITIALISE__DigitalInput__, MANUALINITIALISE );
    
    RESETCONNECTION = new Crestron.Logos.SplusObjects.DigitalInput( RESETCONNECTION__DigitalInput__, this );
    m_DigitalInputList.Add( RESETCONNECTION__DigitalInput__, RESETCONNECTION );
    
    ENABLEDEBUG = new Crestron.Logos.SplusObjects.DigitalInput( ENABLEDEBUG__DigitalInput__, this );
    m_DigitalInputList.Add( ENABLEDEBUG__DigitalInput__, ENABLEDEBUG );
    
    NAVUP = new Crestron.Logos.SplusObjects.DigitalInput( NAVUP__DigitalInput__, this );
    m_DigitalInputList.Add( NAVUP__DigitalInput__, NAVUP );
    
    NAVDOWN = new Crestron.Logos.SplusObjects.DigitalInput( NAVDOWN__DigitalInput__, this );
    m_DigitalInputList.Add( NAVDOWN__DigitalInput__, NAVDOWN );
    
    NAVLEFT = new Crestron.Logos.SplusObjects.DigitalInput( NAVLEFT__DigitalInput__, this );
    m_DigitalInputList.Add( NAVLEFT__DigitalInput__, NAVLEFT );
    
    NAVRIGHT = new Crestron.Logos.SplusObjects.DigitalInput( NAVRIGHT__DigitalInput__, this );
    m_DigitalInputList.Add( NAVRIGHT__DigitalInput__, NAVRIGHT );
    
    NAVSELECT = new Crestron.Logos.SplusObjects.DigitalInput( NAVSELECT__DigitalInput__, this );
    m_DigitalInputList.Add( NAVSELECT__DigitalInput__, NAVSELECT );
    
    NAVMENU = new Crestron.Logos.SplusObjects.DigitalInput( NAVMENU__DigitalInput__, this );
    m_DigitalInputList.Add( NAVMENU__DigitalInput__, NAVMENU );
    
    NAVTV = new Crestron.Logos.SplusObjects.DigitalInput( NAVTV__DigitalInput__, this );
    m_DigitalInputList.Add( NAVTV__DigitalInput__, NAVTV );
    
    SCREENSAVER = new Crestron.Logos.SplusObjects.DigitalInput( SCREENSAVER__DigitalInput__, this );
    m_DigitalInputList.Add( SCREENSAVER__DigitalInput__, SCREENSAVER );
    
    SLEEP = new Crestron.Logos.SplusObjects.DigitalInput( SLEEP__DigitalInput__, this );
    m_DigitalInputList.Add( SLEEP__DigitalInput__, SLEEP );
    
    WAKE = new Crestron.Logos.SplusObjects.DigitalInput( WAKE__DigitalInput__, this );
    m_DigitalInputList.Add( WAKE__DigitalInput__, WAKE );
    
    PLAYPAUSE = new Crestron.Logos.SplusObjects.DigitalInput( PLAYPAUSE__DigitalInput__, this );
    m_DigitalInputList.Add( PLAYPAUSE__DigitalInput__, PLAYPAUSE );
    
    GETINPUTTEXT = new Crestron.Logos.SplusObjects.DigitalInput( GETINPUTTEXT__DigitalInput__, this );
    m_DigitalInputList.Add( GETINPUTTEXT__DigitalInput__, GETINPUTTEXT );
    
    CLEARINPUTTEXT = new Crestron.Logos.SplusObjects.DigitalInput( CLEARINPUTTEXT__DigitalInput__, this );
    m_DigitalInputList.Add( CLEARINPUTTEXT__DigitalInput__, CLEARINPUTTEXT );
    
    CONFIGLOADED = new Crestron.Logos.SplusObjects.DigitalOutput( CONFIGLOADED__DigitalOutput__, this );
    m_DigitalOutputList.Add( CONFIGLOADED__DigitalOutput__, CONFIGLOADED );
    
    TRIALMODEACTIVE = new Crestron.Logos.SplusObjects.DigitalOutput( TRIALMODEACTIVE__DigitalOutput__, this );
    m_DigitalOutputList.Add( TRIALMODEACTIVE__DigitalOutput__, TRIALMODEACTIVE );
    
    LICENCEKEYOK = new Crestron.Logos.SplusObjects.DigitalOutput( LICENCEKEYOK__DigitalOutput__, this );
    m_DigitalOutputList.Add( LICENCEKEYOK__DigitalOutput__, LICENCEKEYOK );
    
    APPLETVFOUND = new Crestron.Logos.SplusObjects.DigitalOutput( APPLETVFOUND__DigitalOutput__, this );
    m_DigitalOutputList.Add( APPLETVFOUND__DigitalOutput__, APPLETVFOUND );
    
    APPLETVCONNECTED = new Crestron.Logos.SplusObjects.DigitalOutput( APPLETVCONNECTED__DigitalOutput__, this );
    m_DigitalOutputList.Add( APPLETVCONNECTED__DigitalOutput__, APPLETVCONNECTED );
    
    APPLETVVERIFIED = new Crestron.Logos.SplusObjects.DigitalOutput( APPLETVVERIFIED__DigitalOutput__, this );
    m_DigitalOutputList.Add( APPLETVVERIFIED__DigitalOutput__, APPLETVVERIFIED );
    
    APPLETVSESSIONACTIVE = new Crestron.Logos.SplusObjects.DigitalOutput( APPLETVSESSIONACTIVE__DigitalOutput__, this );
    m_DigitalOutputList.Add( APPLETVSESSIONACTIVE__DigitalOutput__, APPLETVSESSIONACTIVE );
    
    INPUTTEXTFOCUS = new Crestron.Logos.SplusObjects.DigitalOutput( INPUTTEXTFOCUS__DigitalOutput__, this );
    m_DigitalOutputList.Add( INPUTTEXTFOCUS__DigitalOutput__, INPUTTEXTFOCUS );
    
    // The 128 is this input's maximum string length; it is also the most that a single change can
    // forward to TextEntry.
    TEXTENTRY__DOLLAR__ = new Crestron.Logos.SplusObjects.StringInput( TEXTENTRY__DOLLAR____AnalogSerialInput__, 128, this );
    m_StringInputList.Add( TEXTENTRY__DOLLAR____AnalogSerialInput__, TEXTENTRY__DOLLAR__ );
    
    // A capacity of 100 characters for the app name passed to LaunchAppByName.
    LAUNCHAPPBYNAME__DOLLAR__ = new Crestron.Logos.SplusObjects.StringInput( LAUNCHAPPBYNAME__DOLLAR____AnalogSerialInput__, 100, this );
    m_StringInputList.Add( LAUNCHAPPBYNAME__DOLLAR____AnalogSerialInput__, LAUNCHAPPBYNAME__DOLLAR__ );
    
    CURRENTTEXT__DOLLAR__ = new Crestron.Logos.SplusObjects.StringOutput( CURRENTTEXT__DOLLAR____AnalogSerialOutput__, this );
    m_StringOutputList.Add( CURRENTTEXT__DOLLAR____AnalogSerialOutput__, CURRENTTEXT__DOLLAR__ );
    
    // The array is created with 100 entries and filled one-based, which matches the 100 cap in
    // ONUPDATEAPPLIST.
    APPNAME = new InOutArray<StringOutput>( 100, this );
    for( uint i = 0; i < 100; i++ )
        {
        // Loop index i runs from 0 to 99: array index i + 1 keeps the array one-based, and slot
        // APPNAME__AnalogSerialOutput__ + i gives serial outputs 1 to 100.
        APPNAME[i+1] = new Crestron.Logos.SplusObjects.StringOutput( APPNAME__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( APPNAME__AnalogSerialOutput__ + i, APPNAME[i+1] );
        }
        
    // AUTOINIT is read in FunctionMain, which decides from it whether to call Initialise at
    // start-up.
    AUTOINIT = new Crestron.Logos.SplusObjects.UShortParameter( AUTOINIT__Parameter__, this );
    m_ParameterList.Add( AUTOINIT__Parameter__, AUTOINIT );
    
    APPLETVNAME = new Crestron.Logos.SplusObjects.StringParameter( APPLETVNAME__Parameter__, this );
    m_ParameterList.Add( APPLETVNAME__Parameter__, APPLETVNAME );
    
    
    // Handler binding; each input gets exactly one push handler, and ENABLEDEBUG also gets a
    // release handler, because debug follows the input level.
    MANUALINITIALISE.OnDigitalPush.Add( new InputChangeHandlerWrapper( MANUALINITIALISE_OnPush_0, false ) );
    RESETCONNECTION.OnDigitalPush.Add( new InputChangeHandlerWrapper( RESETCONNECTION_OnPush_1, false ) );
    ENABLEDEBUG.OnDigitalPush.Add( new InputChangeHandlerWrapper( ENABLEDEBUG_OnPush_2, false ) );
    ENABLEDEBUG.OnDigitalRelease.Add( new InputChangeHandlerWrapper( ENABLEDEBUG_OnRelease_3, false ) );
    // The second argument is true for exactly the nine handlers that contain the Delay polling
    // loop, from here through PLAYPAUSE, and false for every handler that returns without waiting.
    NAVUP.OnDigitalPush.Add( new InputChangeHandlerWrapper( NAVUP_OnPush_4, true ) );
    NAVDOWN.OnDigitalPush.Add( new InputChangeHandlerWrapper( NAVDOWN_OnPush_5, true ) );
    NAVLEFT.OnDigitalPush.Add( new InputChangeHandlerWrapper( NAVLEFT_OnPush_6, true ) );
    NAVRIGHT.OnDigitalPush.Add( new InputChangeHandlerWrapper( NAVRIGHT_OnPush_7, true ) );
    NAVSELECT.OnDigitalPush.Add( new InputChangeHandlerWrapper( NAVSELECT_OnPush_8, true ) );
    NAVMENU.OnDigitalPush.Add( new InputChangeHandlerWrapper( NAVMENU_OnPush_9, true ) );
    NAVTV.OnDigitalPush.Add( new InputChangeHandlerWrapper( NAVTV_OnPush_10, true ) );
    SCREENSAVER.OnDigitalPush.Add( new InputChangeHandlerWrapper( SCREENSAVER_OnPush_11, true ) );
    SLEEP.OnDigitalPush.Add( new InputChangeHandlerWrapper( SLEEP_OnPush_12, true ) );
    WAKE.OnDigitalPush.Add( new InputChangeHandlerWrapper( WAKE_OnPush_13, true ) );
    PLAYPAUSE.OnDigitalPush.Add( new InputChangeHandlerWrapper( PLAYPAUSE_OnPush_14, true ) );
    GETINPUTTEXT.OnDigitalPush.Add( new InputChangeHandlerWrapper( GETINPUTTEXT_OnPush_15, false ) );
    CLEARINPUTTEXT.OnDigitalPush.Add( new InputChangeHandlerWrapper( CLEARINPUTTEXT_OnPush_16, false ) );
    TEXTENTRY__DOLLAR__.OnSerialChange.Add( new InputChangeHandlerWrapper( TEXTENTRY__DOLLAR___OnChange_17, false ) );
    LAUNCHAPPBYNAME__DOLLAR__.OnSerialChange.Add( new InputChangeHandlerWrapper( LAUNCHAPPBYNAME__DOLLAR___OnChange_18, false ) );
    
    // Fills the NVRAM structure's attribute list; with no fields declared, this registers nothing
    // to keep.
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    NVRAM = _SplusNVRAM;
    
    }
    
    /// <summary>
    /// The only place G_ATV is created; FunctionMain and every event handler dereference it, so
    /// this must run before them.
    /// </summary>
    public override void LogosSimplSharpInitialize()
    {
    G_ATV  = new Zenvatix.SimplSharp.CompanionLink.CLinkSPlus();
    
    
    }
    
    /// <summary>
    /// Passes the instance name, reference ID and string encoding straight to SplusObject; all
    /// setup happens in the initialise methods, not here.
    /// </summary>
    public UserModuleClass_APPLE_TV_CLIENT__ZENVATIX__V4_02 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    
    /// <summary>
    /// Returns 1 for null and 0 otherwise, giving an integer truth value in the same style as the
    /// event and mutex wrappers.
    /// </summary>
    public int IsNull(object obj){ return (obj == null) ? 1 : 0; }
    
    
}
}
