// The example host: does the host's part of the game (frames, touches, buttons, the ad calls) from one
// command a line on standard input, running one frame after each command; see README.md.
using System;
using System.Globalization;
using System.IO;
using Ad;
using UI.OneLineCurve;
using UnityEngine;

UIOneLineCurveFrame frame = new GameObject("UIOneLineCurveFrame").AddComponent<UIOneLineCurveFrame>();
GamePlayMonitor.onCompleteGame = () => Console.WriteLine("level complete");
ADUtil.calleeVideoStateChange = available => Console.WriteLine("video available: " + available);
ADUtil.calleeAdEvent = (code, ev) => Console.WriteLine($"ad {code}: {ev}");

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith("#"))
    {
        continue;
    }
    Console.WriteLine("> " + line.Trim());
    Vector2 pos = words.Length > 2 ? new Vector2(Number(words[1]), Number(words[2])) : default;
    switch (words[0])
    {
        case "level": frame.Open(int.Parse(words[1])); break;
        case "down": frame.OnTouchBegin(pos); break;
        case "move": frame.OnTouchMove(pos); break;
        case "up": frame.OnTouchEnd(pos); break;
        case "undo": frame.OnUndoClick(); break;
        case "reset": frame.OnResetClick(); break;
        case "tip": frame.OnTipClick(); break;
        case "color": frame.OnColorClick(int.Parse(words[1])); break;
        case "close": frame.Close(); break;
        case "wait":
            // The frame after each command is the last of these.
            for (int i = 1; i < Math.Round(Number(words[1]) * 60); i++)
            {
                Time.RunFrame();
            }
            break;
        case "show":
            if (frame.transform.childCount > 0)
            {
                Show(frame.transform.GetChild(0));
            }
            break;
        case "ads": ADUtil.Init(JsonUtility.FromJson<AdCfg>(File.ReadAllText(words[1]))); break;
        case "load": ADUtil.Load(words[1]); break;
        case "play": ADUtil.Show(words[1]); break;
        case "dispose": ADUtil.Dispose(words[1]); break;
        case "offline": Application.internetReachability = NetworkReachability.NotReachable; break;
        case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
        default: Console.WriteLine("unknown command"); break;
    }
    Time.RunFrame();
}

static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

static string Text(Vector3 v) => FormattableString.Invariant($"({v.x:0.#}, {v.y:0.#})");

static string Rect(Color c) => FormattableString.Invariant($"rect ({c.r:0.###}, {c.g:0.###}, {c.b:0.###}, {c.a:0.###})");

// One line for each object under the play view: name, active, position, z rotation, sorting order,
// colour (the sprite rect), and for a curve its count of line positions and its last position.
static void Show(Transform playView)
{
    Console.WriteLine("touchable: " + playView.parent.GetComponent<UIOneLineCurveFrame>().touchable);
    for (int i = 0; i < playView.childCount; i++)
    {
        GameObject go = playView.GetChild(i).gameObject;
        string text = $"  {go.name} {(go.activeSelf ? "on" : "off")} at {Text(go.transform.localPosition)} rot {go.transform.localEulerAngles.z:0.#} order {go.GetComponent<Renderer>().sortingOrder}";
        LineRenderer line = go.GetComponent<LineRenderer>();
        MeshFilter mesh = go.GetComponent<MeshFilter>();
        if (line != null)
        {
            text += $" {Rect(line.startColor)} positions {line.positionCount}" + (line.positionCount > 0 ? " last " + Text(line.GetPosition(line.positionCount - 1)) : "");
        }
        else if (mesh != null && mesh.mesh.colors.Length > 0)
        {
            text += " " + Rect(mesh.mesh.colors[0]);
        }
        Console.WriteLine(text);
    }
}
