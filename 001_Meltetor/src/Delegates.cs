/*
 * Callback signatures that take one bool, float, int, object or string argument, or none, and
 * return nothing.
 */
using System;

public delegate void BoolDelegate(Boolean result);

public delegate void FloatDelegate(float f);

public delegate void IntDelegate(Int32 index);

public delegate void ObjectDelegate(System.Object result);

public delegate void StringDelegate(String text);

public delegate void VoidDelegate();
