/*
 * Event argument types that each carry a single string or float value.
 */
using System;
public class StringEventArgs : EventArgs
{
    public string data;
    public StringEventArgs(string d) { data = d; }
}
public class FloatEventArgs : EventArgs
{
    public float data;
    public FloatEventArgs(float d) { data = d; }
}
