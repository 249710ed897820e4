using System.Collections;
using System.IO;
using UnityEngine;

namespace SnowballSquad {
/// <summary>Exercises the real online connection: queues for a match, drives the
/// player toward the opponent, then records a screenshot and a pass/fail line.</summary>
public sealed class OnlineSmoke:MonoBehaviour{MatchManager match;OnlineClient online;string label;bool driving;float started;Vector3 initial;
public void Initialize(MatchManager m,OnlineClient c,string id){match=m;online=c;label=id;}
/// <summary>
/// Waits one frame before connecting so other components finish their own Start, then disables
/// player input so only this script drives the character.
/// </summary>
IEnumerator Start(){yield return null;match.InputController.Automation=true;online.Connect();float deadline=Time.realtimeSinceStartup+25f;
 while(!online.Connected&&Time.realtimeSinceStartup<deadline){yield return null;}if(!online.Connected){Finish(false,"Connect: "+online.Status);yield break;}
 // A label starting with "2" requests a two-player queue; any other label requests size 1.
 int size=label.StartsWith("2")?2:1;online.Request("queue",size,"");deadline=Time.realtimeSinceStartup+40f;
 while(!match.Online&&Time.realtimeSinceStartup<deadline){yield return null;}if(!match.Online){Finish(false,"Matchmaking: "+online.Status);yield break;}
 // The start position is kept so the final check can prove the player actually moved.
 initial=match.Player.transform.position; started=Time.realtimeSinceStartup; driving=true;
 yield return new WaitForSecondsRealtime(16f);
 ScreenCapture.CaptureScreenshot(Path.Combine(Directory.GetCurrentDirectory(),"Artifacts","pvp-"+label+".png"));
 // Waiting for end of frame gives the screenshot request a rendered frame before the process
 // quits.
 yield return new WaitForEndOfFrame();
 // Live servers vary independently, so this smoke proves the online room
 // and movement rather than assuming one remote snowball has hit.
 bool valid=match.Online&&match.Living(0)+match.Living(1)>0&&Vector3.Distance(initial,match.Player.transform.position)>.1f;
 Finish(valid,"players="+(match.Allies.Count+match.Enemies.Count)+" elapsed="+match.Elapsed+" hp="+match.Player.Health.Current);
}
/// <summary>
/// Cycles every 1.5 seconds: charge for the first 0.75 s, release between 0.75 and 0.85 s, then
/// idle until the cycle restarts.
/// </summary>
void Update(){if(!driving||!match.Online)return;Vector3 toOpponent=match.Opponent.transform.position-match.Player.transform.position;toOpponent.y=0;float t=(Time.realtimeSinceStartup-started)%1.5f;
 // Movement runs at half stick toward the opponent, while aim uses the full flattened direction.
 match.Player.Command=new CombatCommand{aim=toOpponent.normalized,move=new Vector2(toOpponent.x,toOpponent.z).normalized*.5f,charge=t<.75f,release=t>=.75f&&t<.85f};}
/// <summary>
/// Exit code 0 on pass and 1 on fail, so an outer runner can read the result without parsing the
/// file.
/// </summary>
void Finish(bool passed,string detail){string line=(passed?"PASS ":"FAIL ")+label+" "+detail;File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(),"Artifacts","pvp-"+label+".txt"),line);Debug.Log(line);Application.Quit(passed?0:1);}
}}
