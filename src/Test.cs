/*
 * Logs several integers as base-2 strings and one vector angle on wake, and draws two buttons that
 * each time a million-pass integer loop, one using division and one using remainder, logging the
 * elapsed real time so the two can be compared.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
    void Awake()
    {
        // Convert.ToString with base 2 writes a negative int as its full 32-bit two's-complement
        // pattern, so -1 below logs as thirty-two ones.
        Debug.Log(System.Convert.ToString(-18, 2));
        Debug.Log(System.Convert.ToString(-36, 2));
        Debug.Log(System.Convert.ToString(-1207959552, 2));
        Debug.Log(System.Convert.ToString(1879048192, 2));
        Debug.Log(System.Convert.ToString(17, 2));
        Debug.Log(System.Convert.ToString(8, 2));
        Debug.Log(System.Convert.ToString(-128, 2));
        Debug.Log(System.Convert.ToString(-1, 2));
        Debug.Log(Vector2.Angle(new Vector2(1f, 1f), new Vector2(0f, 0f)));
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(20, 20, 200, 50), "Test 1"))
        {
           Test1();
        }

        if (GUI.Button(new Rect(20, 100, 200, 50), "Test 2"))
        {
            Test2();
        }
    }

    void Test1()
    {
        float start = Time.realtimeSinceStartup;
        int result = 0;

        const int LIMIT = 1000000;
        const int D = 9999999;

        // Starts at 1 so the divisor is never zero; result is overwritten on each pass and only
        // the elapsed time is reported.
        for (int i = 1; i < LIMIT; i++)
        {
            result = (D / i);
        }

        float end = Time.realtimeSinceStartup;
        Debug.Log("Test1 " + (end - start));
    }

    void Test2()
    {
        float start = Time.realtimeSinceStartup;
        int result = 0;

        const int LIMIT = 1000000;
        const int D = 9999999;

        // Same loop and bounds as Test1 with % in place of /, so only the operator differs between
        // the two timings.
        for (int i = 1; i < LIMIT; i++)
        {
            result = (D % i);
        }

        float end = Time.realtimeSinceStartup;
        Debug.Log("Test2 " + (end - start));
    }
}
