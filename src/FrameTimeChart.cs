/*
 * Records how long each of the last 100 frames took in a ring buffer and shows the result on
 * screen. OnPostRender draws one bar per frame in the top-left corner with guide lines at 60, 30
 * and 10 FPS, and OnGUI prints the mean of the last 20 frames in milliseconds. Unity calls
 * OnPostRender only for a script on a camera.
 */
using System;
using UnityEngine;

// attach this to an object in your scene to record frame times
public class FrameTimeChart : MonoBehaviour
{
    // frame time data
    private static readonly int keepFrameDurations = 100;
    private float lastFrameTime;
    private float[] frameDurations = new float[keepFrameDurations];
    /// <summary>
    /// Index of the next slot to write, which is also the oldest sample once the buffer has
    /// wrapped.
    /// </summary>
    private int frameDurationsPointer;

    // rendering stuff
    private Material lineMaterial;

    private void CreateLineMaterial ()
    {
        if (!lineMaterial)
        {
            lineMaterial = new Material("Shader \"Lines/Background\" { Properties { _Color (\"Main Color\", Color) = (1,1,1,1) } SubShader { Pass { ZWrite on  Blend SrcAlpha OneMinusSrcAlpha Colormask RGBA Lighting Off Offset 1, 1 Color[_Color] }}}");
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;

            lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    private void Start ()
    {
        lastFrameTime = Time.time;
        CreateLineMaterial();
    }

    private void Update ()
    {
        float now = Time.time;
        // The first duration is measured from Start; each later one is the Time.time gap between
        // two Updates.
        frameDurations[frameDurationsPointer] = now - lastFrameTime;
        ++frameDurationsPointer;
        if (frameDurationsPointer == keepFrameDurations)
        {
            frameDurationsPointer = 0;
        }
        lastFrameTime = now;
    }

    public void OnPostRender ()
    {
        GL.PushMatrix();
        // Pixel coordinates put the origin at the bottom left, so Screen.height is the top edge
        // and the box is 200 by 100 pixels.
        GL.LoadPixelMatrix();
        CreateLineMaterial();

        lineMaterial.color = new Color(0,0,0,0.75f);
        lineMaterial.SetPass(0);
        float scale = 100.0f;
        // draw background box
        GL.Begin(GL.QUADS);
        GL.Vertex3(0, Screen.height, 0);
        GL.Vertex3(keepFrameDurations * 2, Screen.height, 0);
        GL.Vertex3(keepFrameDurations * 2, Screen.height - scale, 0);
        GL.Vertex3(0, Screen.height - scale, 0);
        GL.End();

        // draw frame chart
        lineMaterial.color = new Color(0.5f,0.5f,0.5f, 1.0f);
        lineMaterial.SetPass(0);
        GL.Begin(GL.LINES);
        // Starting from the oldest sample puts the newest bar at the right, with bars 2 pixels
        // apart.
        int pointer = frameDurationsPointer;
        // A frame of 0.12 s fills the full 100 pixels. 1/60 s is about 13.9 px, 1/30 s about 27.8
        // px and 0.1 s about 83.3 px, which is where the guide lines are drawn.
        float yScale = scale / 0.12f;
        for (int i = 0;i < keepFrameDurations;++i)
        {
            float yTop = frameDurations[pointer] * yScale;
            GL.Vertex3(i * 2, Screen.height - scale, 0);
            GL.Vertex3(i * 2, Screen.height - scale + yTop, 0);
            ++pointer;
            if (pointer == keepFrameDurations)
            {
                pointer = 0;
            }
        }
        GL.End();

        float lineYTop = (1.0f/60.0f) * yScale;
        DrawColoredLine(0, Screen.height - scale + lineYTop, 2 * keepFrameDurations + 2, Screen.height - scale + lineYTop, new Color(0,1,0,0.5f));  // green at 60 FPS
        lineYTop = (1.0f/30.0f) * yScale;
        DrawColoredLine(0, Screen.height - scale + lineYTop, 2 * keepFrameDurations + 2, Screen.height - scale + lineYTop, new Color(1,1,0,0.5f));  // yellow at 30 FPS
        lineYTop = 0.1f * yScale;
        DrawColoredLine(0, Screen.height - scale + lineYTop, 2 * keepFrameDurations + 2, Screen.height - scale + lineYTop, new Color(1,0,0,0.5f));  // red at 10 FPS

        GL.PopMatrix();
    }

    private void DrawColoredLine (float x1, float y1, float x2, float y2, Color color)
    {
        lineMaterial.color = color;
        lineMaterial.SetPass(0);
        GL.Begin(GL.LINES);
        GL.Vertex3(x1, y1, 0);
        GL.Vertex3(x2, y2, 0);
        GL.End();
    }

    // GUI to draw the average so it's easier to read
    public void OnGUI ()
    {
        float avg = 0.0f;
        // Steps back 20 slots with wraparound: with the pointer at 5, it reads slots 85 to 99 and
        // then 0 to 4.
        int p = (frameDurationsPointer + keepFrameDurations - 20) % keepFrameDurations;
        for (int i = 0;i < 20;++i)
        {
            avg += frameDurations[p];
            ++p;
            if (p == keepFrameDurations)
            {
                p = 0;
            }
        }
        avg /= 20.0f;

        GUI.color = Color.white;
        GUI.Label(new Rect(1, 1, 100, 20), String.Format("{0:0.0}ms", avg * 1000.0f));
    }
}
