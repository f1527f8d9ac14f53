/*
 * Converts a comma-separated route script into a map script, a station list and a structure list,
 * and provides the window that starts these conversions and shows their log.
 * RouteReader.ConvertRoute reads the script line by line, turns each statement into a SegmentList
 * and dispatches it by segment name to a Process method. That method either writes to the
 * MapScriptWriter or updates shared state: the current position, per-rail state for rails, poles,
 * walls and dikes, the object-name table, ground cycles and stations. Pole, wall and dike
 * repeaters are started and ended together with their rail. MyForm creates a fresh RouteReader for
 * each route and reads its Stations and ObjectNames only after ConvertRoute has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Templating;

namespace BveConverter
{
public class RouteReader
{
/// <summary>
/// A relative folder name ending in the separator; InitDefaultObjects prefixes it to every built-in
/// object file.
/// </summary>
public static string DefaultPath=@"default"+Path.DirectorySeparatorChar;

/// <summary>
/// Sizes every per-rail array. Rail indices are parsed with range 0..MaxRails-1, and an
/// out-of-range index is logged and falls back to the default, not clamped: 20 becomes 0.
/// </summary>
private const int MaxRails=16;
private ILogger logger;
/// <summary>
/// position is the current track position, set by bare-number statements and read by ProcessTrack
/// and PutStructure; lineNumber only labels error messages.
/// </summary>
private int lineNumber,position;
private MapScriptWriter writer;
/// <summary>
/// Maps structure keys to file paths. Later assignments overwrite earlier ones, and the SortedList
/// keeps the keys ordered, so Structure.txt is written in key order.
/// </summary>
private System.Collections.Generic.SortedList<string,string> objectNames=new System.Collections.Generic.SortedList<string,string>();
private System.Collections.Generic.List<StationEntry> stations=new System.Collections.Generic.List<StationEntry>();
/// <summary>
/// Slots start as null and are filled only by a background load.
/// </summary>
private RouteFile[] backgrounds=new RouteFile[256];
private string startupPath=System.Windows.Forms.Application.StartupPath+Path.DirectorySeparatorChar;
private TemplateEngine templateEngine=new TemplateEngine();
/// <summary>
/// Indexed by rail type: Train.Rail stores a sound number here, and Track.RailType on rail 0 reads
/// it back.
/// </summary>
private int[] runSounds=new int[256];
/// <summary>
/// For each ground index, the structure keys its repeater cycles through. ConvertRoute resets each
/// entry to the single key "GroundN".
/// </summary>
private string[][] groundCycles=new string[256][];
private RouteReader.RailState[] rails=new RouteReader.RailState[MaxRails];
private RouteReader.PoleState[] poles=new RouteReader.PoleState[MaxRails];
private RouteReader.WallState[] wallsLeft=new RouteReader.WallState[MaxRails];
private RouteReader.WallState[] wallsRight=new RouteReader.WallState[MaxRails];
private RouteReader.WallState[] dikesLeft=new RouteReader.WallState[MaxRails];
private RouteReader.WallState[] dikesRight=new RouteReader.WallState[MaxRails];
/// <summary>
/// The invariant culture, so numbers always parse with '.' as the decimal separator, whatever the
/// system locale.
/// </summary>
private System.Globalization.CultureInfo culture=new System.Globalization.CultureInfo("");

/// <summary>
/// Fills every per-rail slot so the Process methods never meet a null state object.
/// </summary>
public RouteReader(ILogger logger)
{
this.logger=logger;

for(int i=0;i<MaxRails;i++)
rails[i]=new RailState();
for(int i=0;i<MaxRails;i++)
poles[i]=new PoleState();
for(int i=0;i<MaxRails;i++)
wallsLeft[i]=new WallState();
for(int i=0;i<MaxRails;i++)
wallsRight[i]=new WallState();
for(int i=0;i<MaxRails;i++)
dikesLeft[i]=new WallState();
for(int i=0;i<MaxRails;i++)
dikesRight[i]=new WallState();
}

public System.Collections.Generic.SortedList<string,string> ObjectNames{get{return objectNames;}}

public System.Collections.Generic.List<StationEntry> Stations{get{return stations;}}

/// <summary>
/// An empty text returns the default without logging. Unparsable text, or text outside min..max, is
/// logged with the line number and also gives the default. For example, "300" with max 255 throws
/// "Invalid Value" inside the try, the catch logs it, and the default is returned.
/// </summary>
private float ParseValue(string text,float defaultValue,float min,float max)
{
float value;
if(text.Length!=0)
{
try{
value=float.Parse(text,culture);
if(value>max||value<min)throw new System.Exception("Invalid Value");
return value;
}catch(System.Exception ex){
logger.Log(String.Format("[ERROR] {0} '{1}' (line {2})",ex.Message,text,lineNumber));
}
}
else return defaultValue;

return defaultValue;
}

/// <summary>
/// Same as the ranged float parse, but any parsable float is accepted.
/// </summary>
private float ParseValue(string text,float defaultValue)
{
float value;
if(text.Length!=0)
{
try{
value=float.Parse(text,culture);
return value;
}catch(System.Exception ex){
logger.Log(String.Format("[ERROR] {0} '{1}' (line {2})",ex.Message,text,lineNumber));
}
}
else return defaultValue;

return defaultValue;
}

/// <summary>
/// Integer parse with range check; text with a fraction such as "1.5" fails to parse and yields the
/// default.
/// </summary>
private int ParseValue(string text,int defaultValue,int min,int max)
{
int value;
if(text.Length!=0)
{
try{
value=int.Parse(text,culture);
if(value>max||value<min)throw new System.Exception("Invalid Value");
return value;
}catch(System.Exception ex){
logger.Log(String.Format("[ERROR] {0} '{1}' (line {2})",ex.Message,text,lineNumber));
}
}
else return defaultValue;

return defaultValue;
}

/// <summary>
/// Integer parse without a range; empty or unparsable text yields the default.
/// </summary>
private int ParseValue(string text,int defaultValue)
{
int value;
if(text.Length!=0)
{
try{
value=int.Parse(text,culture);
return value;
}catch(System.Exception ex){
logger.Log(String.Format("[ERROR] {0} '{1}' (line {2})",ex.Message,text,lineNumber));
}
}
else return defaultValue;

return defaultValue;
}

/// <summary>
/// Reads an integer, where any nonzero value is true. Text such as "true" fails to parse, is
/// logged, and gives the default.
/// </summary>
private bool ParseValue(string text,bool defaultValue)
{
bool value;
if(text.Length!=0)
{
try{
value=int.Parse(text,culture)!=0;
return value;
}catch(System.Exception ex){
logger.Log(String.Format("[ERROR] {0} '{1}' (line {2})",ex.Message,text,lineNumber));
}
}
else return defaultValue;

return defaultValue;
}

/// <summary>
/// Removes exactly one pair of surrounding double quotes and only when both ends have one; a lone
/// quote character is left as is.
/// </summary>
private string Unquote(string text)
{
int length=text.Length;
if(length>=2&&text.Substring(0,1)==@"""" & text.Substring(length-1,1)==@"""")return text.Substring(1,length-2);
else return text;
}

/// <summary>
/// InitDefaultObjects runs first so that Structure statements in the route can overwrite the
/// built-in entries.
/// </summary>
public void ConvertRoute(string path,string outputPath)
{
InitDefaultObjects();
for(int index=0;index<groundCycles.Length;index++)groundCycles[index]=new string[]{"Ground"+index.ToString()};
logger.Log("Convert route "+path);
// Code page 932 is the default, but with byte-order-mark detection on, a BOM in the file selects
// its own encoding.
using(System.IO.StreamReader reader=new System.IO.StreamReader(path,System.Text.Encoding.GetEncoding(932),true))
{
writer=new MapScriptWriter(outputPath);
lineNumber=0;
// The With prefix carries across lines until the next With statement replaces it.
string prefix=string.Empty;
string line,text;
while((line=reader.ReadLine())!=null)
{
lineNumber++;
// Each comma-separated part is handled as a separate statement.
string[] parts=line.Split(',');
foreach(string part in parts)
{
try{
text=part;
text=text.Trim();
text=Unquote(text);
if(text.Length==0)continue;
// Only a part that begins with ';' is a comment; parts after later commas on the same line are
// still processed.
if(text.Substring(0,1)==";")writer.WriteComment(text.Substring(1));
else if(App.Utilities.PathHelper.SubstringBefore(text," ").ToLower()=="with")prefix=App.Utilities.PathHelper.SubstringAfter(text," ").TrimStart();
else
{
// A part starting with a digit is a position. It gets a leading space, and ProcessCommand's
// empty-name case reads the number from the first segment's arguments. A part starting with '.'
// gets the With prefix: after "with track", ".rail 1" becomes "track.rail 1".
if(text[0]>='0'&&text[0]<='9')text=" "+text;if(text.Substring(0,1)==".")text=prefix+text;
SegmentList command=new SegmentList(templateEngine);
command.Parse(text);
ProcessCommand(command);
}
}catch(System.Exception ex){
logger.Log(String.Format("[ERROR] {0} (line {1})",ex.Message,lineNumber));
}
}
}
// Disposed after the last line is read.
writer.Dispose();
}
}

/// <summary>
/// Registers the fallback file for every key that ProcessTrack can put without the route loading
/// it: the signal pole, speed-limit signs and digits 0–9, stop, beacons 0–7, and poles "Pole0_0" to
/// "Pole3_0". Beacons 5–7 all point to null.x.
/// </summary>
private void InitDefaultObjects()
{
objectNames["SigPole"]=DefaultPath+@"SigPole.x";

objectNames["SpeedlimBeginL"]=DefaultPath+@"SpeedlimL.x";
objectNames["SpeedlimBegin"]=DefaultPath+@"Speedlim.x";
objectNames["SpeedlimBeginR"]=DefaultPath+@"SpeedlimR.x";
objectNames["SpeedlimEnd"]=DefaultPath+@"SpeedlimEnd.x";
objectNames["SpeedlimPole"]=DefaultPath+@"SpeedlimPole.x";
for(int digit=0;digit<10;digit++)
{
string key="Speedlim"+digit.ToString();objectNames[key]=DefaultPath+key+".x";
}

objectNames["Stop"]=DefaultPath+@"Stop.x";
for(int beacon=0;beacon<5;beacon++)
{
string key="Beacon"+beacon.ToString();objectNames[key]=DefaultPath+key+".x";
}
for(int beacon=5;beacon<8;beacon++)
{
string key="Beacon"+beacon.ToString();objectNames[key]=DefaultPath+"null.x";
}
for(int pole=0;pole<4;pole++)
{
// The "_0" suffix matches the pole key "Pole"+Number+"_"+SubNumber when the sub-number is 0.
string key="Pole"+pole.ToString();objectNames[key+"_0"]=DefaultPath+key+".x";
}

}

private void ProcessCommand(SegmentList command)
{
// Dispatches on the first segment's name; each Process method then switches on the second segment.
switch(command[0].SegmentName)
{

case"":
position=(int)ParseValue(command[0].Arguments[0],0,0,float.MaxValue);
writer.WritePosition(position);
break;

case"$sub":
if(command[1].SegmentName=="="){int slot=ParseValue(command[0].Arguments[0],0,0,255);templateEngine.SlotValues[slot]=command[1].Arguments[0];}
break;

case"route":ProcessRoute(command);break;
case"train":ProcessTrain(command);break;
case"texture":ProcessTexture(command);break;
case"structure":ProcessStructure(command);break;
case"signal":ProcessSignal(command);break;
case"cycle":ProcessCycle(command);break;
case"track":ProcessTrack(command);break;

default:
logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
break;
}
}

private void ProcessTrain(SegmentList command)
{
switch(command[1].SegmentName)
{

// Accepted without output, so these produce no error.
case"folder":case"flange":case"timetable":case"run":
break;

case"rail":
runSounds[ParseValue(command[1].Arguments[0],0,0,runSounds.Length-1)]=ParseValue(command[2].Arguments[0],0);
break;

default:
logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
break;
}
}


private void ProcessRoute(SegmentList command)
{
switch(command[1].SegmentName)
{

case"gauge":
writer.WriteGauge(ParseValue(command[1].Arguments[0],1067,0,int.MaxValue));
break;

// These Route statements are accepted with no output.
case"comment":
case"timetable":
case"change":
case"signal":
case"runinterval":
case"developerid":
case"lightdirection":
case"directionallight":
case"ambientlight":
break;

default:
logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
break;
}
}


private void ProcessTexture(SegmentList command)
{
switch(command[1].SegmentName)
{

case"background":
switch(command[2].SegmentName)
{
case"":case"load":
					int index=ParseValue(command[1].Arguments[0],0,0,backgrounds.Length-1);
// The RouteFile's OutputPath is registered under "BackgroundN", the key Track background
// statements refer to.
backgrounds[index]=new RouteFile(command[2].Arguments[0]);
objectNames["Background"+index.ToString()]=backgrounds[index].OutputPath;
break;
case"x":
backgrounds[ParseValue(command[1].Arguments[0],0,0,backgrounds.Length-1)].Interval=ParseValue(command[2].Arguments[0],6,1,int.MaxValue);
break;
default:
logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
break;
}
break;

default:
logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
break;
}
}

public RouteFile[] Backgrounds{get{return backgrounds;}}

private void ProcessStructure(SegmentList command)
{
// Only a load, or an unnamed third segment, registers a file. The key is the kind's prefix plus
// the index argument text as written, not parsed, so "01" and "1" are different keys.
if(command[2].SegmentName=="load"||command[2].SegmentName=="")switch(command[1].SegmentName)
{
case"rail":objectNames["Rail"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"walll":objectNames["WallL"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"wallr":objectNames["WallR"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"dikel":objectNames["DikeL"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"diker":objectNames["DikeR"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"ground":objectNames["Ground"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"freeobj":objectNames["Freeobj"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"formr":objectNames["FormR"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"forml":objectNames["FormL"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"formcr":objectNames["FormCR"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"formcl":objectNames["FormCL"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"roofr":objectNames["RoofR"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"roofl":objectNames["RoofL"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"roofcr":objectNames["RoofCR"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"roofcl":objectNames["RoofCL"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"crackr":objectNames["CrackR"+command[1].Arguments[0]]=command[2].Arguments[0];break;
case"crackl":objectNames["CrackL"+command[1].Arguments[0]]=command[2].Arguments[0];break;
// Pole keys combine two arguments, "Pole"+a+"_"+b, matching the key pole repeaters look up.
case"pole":objectNames["Pole"+command[1].Arguments[0]+"_"+command[1].Arguments[1]]=command[2].Arguments[0];break;
case"beacon":objectNames["Beacon"+command[1].Arguments[0]]=command[2].Arguments[0];break;
default:
logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
break;
}
else logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
}

/// <summary>
/// Signal statements are accepted and write nothing.
/// </summary>
private void ProcessSignal(SegmentList command)
{
//Nothing to do
}

private void ProcessCycle(SegmentList command)
{
int index;
// Replaces the cycle for one ground index with "Ground" plus each argument's text, in order. For
// example, arguments 2 and 3 give {"Ground2","Ground3"}, and no arguments give an empty cycle.
if(command[2].SegmentName=="params" || command[2].SegmentName=="")switch(command[1].SegmentName)
{
case"ground":
index=ParseValue(command[1].Arguments[0],0,0,groundCycles.Length-1);
groundCycles[index]=new string[command[2].Arguments.Count];
for(int i=0;i<groundCycles[index].Length;i++)groundCycles[index][i]="Ground"+command[2].Arguments[i];
break;
default:
logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
break;
}
else logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
}

private void ProcessTrack(SegmentList command)
{
// Every Track statement is ignored once the position reaches 1000000.
if(position>=1000000)return;
switch(command[1].SegmentName)
{

case"curve":
float radius=ParseValue(command[1].Arguments[0],0f);
// The cant takes the radius's sign: radius -600 with cant 100 writes -100. Radius 0 gives cant 0.
writer.WriteCurve(radius,System.Math.Sign(radius)*System.Math.Abs(ParseValue(command[1].Arguments[1],0f)));
break;

case"turn":
writer.WriteTurn(ParseValue(command[1].Arguments[0],0f,-1f,1f));
break;

case"pitch":
writer.WritePitch(ParseValue(command[1].Arguments[0],0f));
break;

case"height":
writer.WriteTrackPosition("Height",0,-ParseValue(command[1].Arguments[0],0f));
break;

case"brightness":
writer.WriteCabBrighten(ParseValue(command[1].Arguments[0],1f,0f,255f));
break;

case"transponder":
case"tr":
if(!ParseValue(command[1].Arguments[2],false))PutStructure("Beacon"+command[1].Arguments[0],0,0,0,0);
break;

case"beacon":
PutStructure("Beacon"+command[1].Arguments[1],0,0,0,0);
break;

case"sigf":
{float x=ParseValue(command[1].Arguments[2],0f),y=ParseValue(command[1].Arguments[3],0f);
// Each signal kind places a pole at x only when y is negative; Signal and Relay also need x to be
// nonzero.
if(y<0){PutStructure("SigPole",0,x,0,0);}
break;}

case"signal":case"sig":
{float x=ParseValue(command[1].Arguments[2],0f),y=ParseValue(command[1].Arguments[3],0f);
if(y<0&&x!=0){PutStructure("SigPole",0,x,0,0);}
break;}

case"relay":
{float x=ParseValue(command[1].Arguments[0],0f),y=ParseValue(command[1].Arguments[1],0f);
if(y<0&&x!=0){PutStructure("SigPole",0,x,0,0);}
break;}

case"limit":
{int speed=ParseValue(command[1].Arguments[0],0,0,int.MaxValue),side=ParseValue(command[1].Arguments[1],0,-1,1),course=ParseValue(command[1].Arguments[2],0,-1,1)+1;
string[] suffixes={"L","","R"};
if(side==0)break;
// The sign stands 2.2 to the left or right.
float x=2.2f*side;
if(speed==0)PutStructure("SpeedlimEnd",0,x,0,0);
else{PutStructure("SpeedlimBegin"+suffixes[course],0,x,0,0);int digits=(int)System.Math.Floor(System.Math.Log10(speed));
for(int digit=0;digit<=digits;digit++){string name="Speedlim"+(speed%10).ToString();
PutStructure(name,0,x+0.2f*(0.5f*digits-digit),0,0);
speed/=10;}}
PutStructure("SpeedlimPole",0,x,0,0);
break;}

case"sta":
stations.Add(new StationEntry(command[1].Arguments[0],ParseTime(command[1].Arguments[1]),ParseTime(command[1].Arguments[2]),1000*ParseValue(command[1].Arguments[8],30),ParseValue(command[1].Arguments[4],1,-1,1)));
break;

case"stop":
writer.WriteStationPut(stations.Count-1,-ParseValue(command[1].Arguments[1],5),ParseValue(command[1].Arguments[2],5));
break;

case"rail":case"railstart":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
var rail=rails[index];
// A snapshot taken before any change, so the later tests compare against the rail's earlier state.
var previous=rail.Clone();
rail.Active=true;
if(command[1].Arguments[3].Length!=0){rail.RailType=ParseValue(command[1].Arguments[3],0);}
// The rail repeater is restarted only when the rail was inactive or its type changed.
if(!previous.Active||rail.RailType!=previous.RailType)writer.WriteRepeaterBegin0("Rail"+index.ToString(),"Rail"+rail.RailType.ToString(),index);
bool moved=false;
if(command[1].Arguments[2].Length!=0){rail.Pitch=ParseValue(command[1].Arguments[2],0f);moved=true;}
if(command[1].Arguments[1].Length!=0){rail.Elevation=ParseValue(command[1].Arguments[1],0f);moved=true;}
if(moved)
{
// If the last recorded change is more than 25 back, the old values are written again at
// position-25 so the change spans only the last 25. Example: LastBlock 0 and position 100 write
// the old values at 75 and the new ones at 100. The initial -25 and the -1 set by railend both
// skip this.
if(previous.LastBlock>=0&previous.LastBlock<position-25)
{
writer.WritePosition(position-25);
writer.WriteTrackPosition(index.ToString(),previous.Elevation,previous.Pitch);writer.WritePosition(position);
}
writer.WriteTrackPosition(index.ToString(),rail.Elevation,rail.Pitch);
rail.LastBlock=position;
}
// A rail that was inactive restarts every pole, wall and dike repeater still marked on it.
if(!previous.Active)
{
if(poles[index].Erected)
{
PoleState pole=poles[index];
// The first pole goes at the next multiple of Spacing at or after position: position 130 with
// spacing 50 gives 129/50*50+50 = 150, and 100 gives 100. Position 0 gives 50, because -1/50
// truncates to 0.
writer.WritePosition((position-1)/pole.Spacing*pole.Spacing+pole.Spacing);
writer.WriteRepeaterBegin("Pole"+index.ToString(),"Pole"+pole.Number+"_"+pole.SubNumber,index,pole.Offset,pole.Rotation,pole.Spacing);
writer.WritePosition(position);
}
if(wallsLeft[index].Present)writer.WriteRepeaterBegin0("WallL"+index.ToString(),"WallL"+wallsLeft[index].Style,index);
if(wallsRight[index].Present)writer.WriteRepeaterBegin0("WallR"+index.ToString(),"WallR"+wallsRight[index].Style,index);
if(dikesLeft[index].Present)writer.WriteRepeaterBegin0("DikeL"+index.ToString(),"DikeL"+dikesLeft[index].Style,index);
if(dikesRight[index].Present)writer.WriteRepeaterBegin0("DikeR"+index.ToString(),"DikeR"+dikesRight[index].Style,index);
}
break;}

case"railtype":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
var rail=rails[index];
rail.Active=true;
rail.RailType=ParseValue(command[1].Arguments[1],0);
// Always restarts the rail repeater, but does not start pole, wall or dike repeaters.
writer.WriteRepeaterBegin0("Rail"+index.ToString(),"Rail"+rail.RailType.ToString(),index);
// For rail 0 the type also selects the rolling sound stored by Train.Rail.
if(index==0)writer.WriteRollingNoise(runSounds[ParseValue(command[1].Arguments[1],0,0,runSounds.Length-1)]);
break;}

case"railend":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
var rail=rails[index];
var previous=rail.Clone();
rail.Active=false;
// The end values use the same 25-unit hold as rail start, and LastBlock -1 disables the hold for
// the next start.
if(command[1].Arguments[1].Length!=0){rail.Elevation=ParseValue(command[1].Arguments[1],0f);}
if(command[1].Arguments[2].Length!=0){rail.Pitch=ParseValue(command[1].Arguments[2],0f);}
if(previous.LastBlock>=0&previous.LastBlock<position-25)
{
writer.WritePosition(position-25);
writer.WriteTrackPosition(index.ToString(),previous.Elevation,previous.Pitch);writer.WritePosition(position);
}
writer.WriteTrackPosition(index.ToString(),rail.Elevation,rail.Pitch);
rail.LastBlock=-1;
// Ending an inactive rail writes only the track position; otherwise the rail and every attached
// repeater are ended. The Present and Erected flags stay set, so a later rail start restarts them.
if(!previous.Active)break;
writer.WriteRepeaterEnd("Rail"+index.ToString());
if(poles[index].Erected)writer.WriteRepeaterEnd("Pole"+index.ToString());
if(wallsLeft[index].Present)writer.WriteRepeaterEnd("WallL"+index.ToString());
if(wallsRight[index].Present)writer.WriteRepeaterEnd("WallR"+index.ToString());
if(dikesLeft[index].Present)writer.WriteRepeaterEnd("DikeL"+index.ToString());
if(dikesRight[index].Present)writer.WriteRepeaterEnd("DikeR"+index.ToString());
break;}

case"wall":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
// Direction -1 sets the left side only, 1 the right only, and 0 both.
int direction=ParseValue(command[1].Arguments[1],0,-1,1);
// On an inactive rail the flag and style are only stored; the repeater starts when the rail does.
if(direction<=0){wallsLeft[index].Present=true;wallsLeft[index].Style=ParseValue(command[1].Arguments[2],0);if(rails[index].Active)
writer.WriteRepeaterBegin0("WallL"+index.ToString(),"WallL"+wallsLeft[index].Style,index);}
if(direction<0)break;
wallsRight[index].Present=true;wallsRight[index].Style=ParseValue(command[1].Arguments[2],0);if(rails[index].Active)
writer.WriteRepeaterBegin0("WallR"+index.ToString(),"WallR"+wallsRight[index].Style,index);
break;}

case"wallend":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
// The repeater ends only while the rail is active, but the flag is cleared in every case, so a
// later rail start will not restart it.
if(rails[index].Active&&wallsLeft[index].Present)writer.WriteRepeaterEnd("WallL"+index.ToString());wallsLeft[index].Present=false;
if(rails[index].Active&&wallsRight[index].Present)writer.WriteRepeaterEnd("WallR"+index.ToString());wallsRight[index].Present=false;
break;}

case"dike":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
int direction=ParseValue(command[1].Arguments[1],0,-1,1);
// Same side rules as walls: -1 left, 1 right, 0 both, and the repeater is deferred while the rail
// is inactive.
if(direction<=0){dikesLeft[index].Present=true;dikesLeft[index].Style=ParseValue(command[1].Arguments[2],0);if(rails[index].Active)
writer.WriteRepeaterBegin0("DikeL"+index.ToString(),"DikeL"+dikesLeft[index].Style,index);}
if(direction<0)break;
dikesRight[index].Present=true;dikesRight[index].Style=ParseValue(command[1].Arguments[2],0);if(rails[index].Active)
writer.WriteRepeaterBegin0("DikeR"+index.ToString(),"DikeR"+dikesRight[index].Style,index);
break;}

case"dikeend":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
// Clears both sides, writing repeater ends only while the rail is active.
if(rails[index].Active&&dikesLeft[index].Present)writer.WriteRepeaterEnd("DikeL"+index.ToString());dikesLeft[index].Present=false;
if(rails[index].Active&&dikesRight[index].Present)writer.WriteRepeaterEnd("DikeR"+index.ToString());dikesRight[index].Present=false;
break;}

case"pole":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
var pole=poles[index];
// Arguments left empty keep the pole's earlier values, but Rotation and Offset are recomputed each
// time.
pole.Position=position;
if(command[1].Arguments[1].Length!=0){pole.Number=ParseValue(command[1].Arguments[1],0);}
// Type -1 is accepted by the range and then raised to 0; values outside -1..3 fall back to 0.
if(command[1].Arguments[2].Length!=0){pole.Type=System.Math.Max(ParseValue(command[1].Arguments[2],0,-1,3),0);}
if(command[1].Arguments[4].Length!=0){pole.SubNumber=ParseValue(command[1].Arguments[4],0);}
// Spacing outside 25..50 is logged and becomes 50.
if(command[1].Arguments[3].Length!=0){pole.Spacing=ParseValue(command[1].Arguments[3],50,25,50);}
pole.Rotation=0;
pole.Offset=0;
// With a nonzero Number the pole is shifted by -3.8 per type step; with Number 0, type 1 turns it
// 180 degrees instead.
if(pole.Number!=0)pole.Offset=-3.8f*pole.Type;
else if(pole.Type==1)pole.Rotation=180;
pole.Erected=true;
// The pole is marked erected even on an inactive rail, so the repeater starts with the rail.
if(!rails[index].Active)break;writer.WritePosition((position-1)/pole.Spacing*pole.Spacing+pole.Spacing);
writer.WriteRepeaterBegin("Pole"+index.ToString(),"Pole"+pole.Number+"_"+pole.SubNumber,index,pole.Offset,pole.Rotation,pole.Spacing);
writer.WritePosition(position);
break;}

case"poleend":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1);
var pole=poles[index];
if(!pole.Erected)break;
writer.WriteRepeaterEnd("Pole"+index.ToString());
pole.Erected=false;
break;}

case"form":
{int index=ParseValue(command[1].Arguments[0],0,0,MaxRails-1),other,side;
// "L" or "R" puts the platform on that side of this rail alone. Otherwise the argument is another
// rail, index 1..15. Its higher elevation gives side 1; equal elevation gives 0, treated as right.
switch(command[1].Arguments[1].ToLower())
{
case"l":side=-1;other=0;break;
case"r":side=1;other=0;break;
default:other=ParseValue(command[1].Arguments[1],1,1,MaxRails-1);side=System.Math.Sign(rails[other].Elevation-rails[index].Elevation);break;
}
int form=ParseValue(command[1].Arguments[3],0);
string name=(side>=0?"FormR":"FormL")+form;
writer.WriteStructurePut0(name,index);
name=(side>=0?"FormCR":"FormCL")+form;
// With another rail, the connecting piece spans both rails, and the opposite-side piece goes on
// the other rail. Example: rail 0 at 0 and rail 1 at 3.8 put FormR on 0, FormCR between 0 and 1,
// and FormL on 1.
if(other!=0)writer.WriteStructureBetween(name,index,other);else writer.WriteStructurePut0(name,index);
if(other!=0)
{
name=(side>=0?"FormL":"FormR")+form;
writer.WriteStructurePut0(name,other);
}
// Roof 0 means no roof; otherwise the roof pieces follow the same pattern as the platform.
int roof=ParseValue(command[1].Arguments[2],0);if(roof==0)break;
name=(side>=0?"RoofR":"RoofL")+roof;
writer.WriteStructurePut0(name,index);
name=(side>=0?"RoofCR":"RoofCL")+roof;
if(other!=0)writer.WriteStructureBetween(name,index,other);else writer.WriteStructurePut0(name,index);
if(other==0)break;
name=(side>=0?"RoofL":"RoofR")+roof;
writer.WriteStructurePut0(name,other);
break;}

case"crack":
{int first=ParseValue(command[1].Arguments[0],0,0,MaxRails-1),second=ParseValue(command[1].Arguments[1],1,1,MaxRails-1);
// The crack is left-handed when the second rail is lower than the first; otherwise, equal heights
// included, it is right-handed.
string name=(rails[second].Elevation<rails[first].Elevation?"CrackL":"CrackR")+ParseValue(command[1].Arguments[2],0);
writer.WriteStructureBetween(name,first,second);
break;}

case"ground":
var cycle=groundCycles[ParseValue(command[1].Arguments[0],0,0,groundCycles.Length-1)];
 var queue = new Queue<string>();
 foreach(string item in cycle)queue.Enqueue(item);
 writer.WriteRepeaterBeginWithQueue("Gruond", queue, "Height");
break;

case"freeobj":
int railIndex=ParseValue(command[1].Arguments[0],0,-1,MaxRails-1);
 // The key uses the parsed number, so "01" looks up "Freeobj1".
 PutStructure("Freeobj"+ParseValue(command[1].Arguments[1],0),railIndex,ParseValue(command[1].Arguments[2],0f),ParseValue(command[1].Arguments[3],0f),ParseValue(command[1].Arguments[4],0f));
break;

case"back":case"background":case"bg":
writer.WriteBackgroundChange("Background"+command[1].Arguments[0]);
break;

// These Track statements are accepted with no output.
case"accuracy":case"adhesion":case"fog":case"section":case"announce":case"doppler":case"marker":case"pattern":case"pretrain":
break;

default:
logger.Log(String.Format("[ERROR] Invalid syntax '{0}' (line {1})",command.Source,lineNumber));
break;
}

}

/// <summary>
/// Puts a structure without moving the current position. It steps back to the last multiple of 25,
/// puts the structure with the remainder as its distance, then returns. Example: position 130
/// writes 125, puts at offset 5, and writes 130 again.
/// </summary>
private void PutStructure(string name,int railIndex,float x,float y,float yaw)
{
int offset=position%25;
	string rail=railIndex<0?"Height":railIndex.ToString();
writer.WritePosition(position-offset);
writer.WriteStructurePut(name,rail,x,y,offset,yaw);
writer.WritePosition(position);
}

private int ParseTime(string text)
{
switch(text.ToLower())
{
// Empty text gives -1, "p" int.MinValue and "t" int.MaxValue, instead of a time.
case"":return-1;case"p":return int.MinValue;case"t":return int.MaxValue;
}
string[] parts=text.Split('.');
// Time text is H.MM or H.MMSS in milliseconds: "8.3015" gives 8*3600000 + 30*60000 + 15*1000. Fewer
// than two digits after the dot, or no dot, throws, and the line's error is logged by ConvertRoute.
return 3600000*int.Parse(parts[0])+60000*int.Parse(parts[1].Substring(0,2))+1000*(parts[1].Length>2?int.Parse(parts[1].Substring(2)):0);
}

private class RailState
{
private float elevation,pitch;
/// <summary>
/// lastBlock starts at -25 so the 25-unit hold in rail start is skipped until a real change has
/// been recorded.
/// </summary>
private int lastBlock=-25,railType;
private bool active;
public RailState(){}
public float Elevation{get{return elevation;}set{elevation=value;}}
public float Pitch{get{return pitch;}set{pitch=value;}}
public int LastBlock{get{return lastBlock;}set{lastBlock=value;}}
public bool Active{get{return active;}set{active=value;}}
public int RailType{get{return railType;}set{railType=value;}}
/// <summary>
/// Copies every field, so the snapshot is unaffected by later changes to the live state.
/// </summary>
public RailState Clone()
{
RailState copy=new RailState();
copy.elevation=elevation;copy.pitch=pitch;copy.lastBlock=lastBlock;copy.active=active;copy.railType=railType;
return copy;}
}

/// <summary>
/// Style is the number appended to the WallL, WallR, DikeL or DikeR key; Present survives railend
/// so the repeater can restart with the rail.
/// </summary>
private class WallState
{
private int id;
private int style;
private bool present;
public WallState(){}
public int Id{get{return id;}set{id=value;}}
public int Style{get{return style;}set{style=value;}}
public bool Present{get{return present;}set{present=value;}}
}

private class PoleState
{
/// <summary>
/// Number and SubNumber form the key "Pole"+Number+"_"+SubNumber; spacing starts at 50, the largest
/// value Track.Pole accepts.
/// </summary>
private int number,type,subNumber,spacing=50;
private bool erected;
private float offset,rotation;
private int position=-25;
public PoleState(){}
public int Number{get{return number;}set{number=value;}}
public int Type{get{return type;}set{type=value;}}
public int Position{get{return position;}set{position=value;}}
public bool Erected{get{return erected;}set{erected=value;}}
public int SubNumber{get{return subNumber;}set{subNumber=value;}}
public int Spacing{get{return spacing;}set{spacing=value;}}
public float Offset{get{return offset;}set{offset=value;}}
public float Rotation{get{return rotation;}set{rotation=value;}}
}
}
/// <summary>
/// The main window: the output folder, a button that converts a route into Map.txt,
/// Station.txt and Structure.txt there, one that converts structure files into .x meshes with
/// PNG textures, and the log of what the conversions did.
/// </summary>
public class MyForm:System.Windows.Forms.Form,ILogger
{
/// <summary>
/// Both conversions write into this folder; it starts as "output" under the current directory.
/// </summary>
private System.Windows.Forms.TextBox outputFolder=new System.Windows.Forms.TextBox();
private System.Windows.Forms.TextBox logBox=new System.Windows.Forms.TextBox();

public MyForm()
{
Text="Route converter";
ClientSize=new System.Drawing.Size(640,480);
logBox.Multiline=true;
logBox.ReadOnly=true;
logBox.ScrollBars=System.Windows.Forms.ScrollBars.Vertical;
logBox.Dock=System.Windows.Forms.DockStyle.Fill;
outputFolder.Text=Path.Combine(Environment.CurrentDirectory,"output");
outputFolder.Width=320;
System.Windows.Forms.Button routeButton=new System.Windows.Forms.Button();
routeButton.Text="Route...";
routeButton.Click+=RouteButtonClick;
System.Windows.Forms.Button structuresButton=new System.Windows.Forms.Button();
structuresButton.Text="Structures...";
structuresButton.Click+=StructuresButtonClick;
System.Windows.Forms.FlowLayoutPanel bar=new System.Windows.Forms.FlowLayoutPanel();
bar.Dock=System.Windows.Forms.DockStyle.Top;
bar.AutoSize=true;
System.Windows.Forms.Label label=new System.Windows.Forms.Label();
label.Text="Output folder";
label.AutoSize=true;
bar.Controls.Add(label);
bar.Controls.Add(outputFolder);
bar.Controls.Add(routeButton);
bar.Controls.Add(structuresButton);
// The log box is added before the bar, so the Top-docked bar takes its strip first and the Fill
// log box gets the rest.
Controls.Add(logBox);
Controls.Add(bar);
}

/// <summary>
/// Each entry is appended as its own line; both converters log through this method.
/// </summary>
public void Log(string text)
{
logBox.AppendText(text+"\r\n");
}

private void RouteButtonClick(object sender,EventArgs e)
{
using(System.Windows.Forms.OpenFileDialog dialog=new System.Windows.Forms.OpenFileDialog())
{
dialog.Filter="Route files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*";
// The conversion runs synchronously in the click handler, so the window is busy until it finishes.
if(dialog.ShowDialog(this)==System.Windows.Forms.DialogResult.OK)ConvertRoute(dialog.FileName,outputFolder.Text);
}
}

private void StructuresButtonClick(object sender,EventArgs e)
{
using(System.Windows.Forms.OpenFileDialog dialog=new System.Windows.Forms.OpenFileDialog())
{
dialog.Multiselect=true;
dialog.Filter="Structure files (*.csv;*.x)|*.csv;*.x|All files (*.*)|*.*";
if(dialog.ShowDialog(this)==System.Windows.Forms.DialogResult.OK)ConvertStructures(dialog.FileNames,outputFolder.Text);
}
}

/// <summary>
/// Each file is converted on its own; a failure is logged with the file name and the loop moves to
/// the next file.
/// </summary>
internal void ConvertStructures(string[] files,string folder)
{
foreach(string file in files)
{
try{
new App.Meshes.RailwayParser(file,this).Convert(App.Meshes.ParseMode.tgText,folder);
}catch(System.Exception ex){
Log("[ERROR] "+file+": "+ex.Message);
}
}
}

internal void ConvertRoute(string route,string folder)
{
try{
Directory.CreateDirectory(folder);
// A fresh reader per route, so object names, stations and rail state never carry over between
// conversions.
RouteReader reader=new RouteReader(this);
reader.ConvertRoute(route,Path.Combine(folder,"Map.txt"));
// The station list and structure list come from state the reader built, so they must follow
// reader.ConvertRoute.
StationListWriter.WriteStationList(this,reader.Stations,Path.Combine(folder,"Station.txt"));
string structureList=Path.Combine(folder,"Structure.txt");
Log("Create structure list "+structureList);
using(StreamWriter structures=new StreamWriter(structureList))
{
// A header line, then one "key,path" line for each entry in key order.
structures.WriteLine("brasarel structure list 0.02");
foreach(KeyValuePair<string,string> entry in reader.ObjectNames)structures.WriteLine(entry.Key+","+entry.Value);
}
}catch(System.Exception ex){
Log("[ERROR] "+ex.Message);
}
}
}
}
