/*
 * A serializable plain holder for five float components.
 */
using System;

[Serializable]
public class Vector5 
{
	public float x;
	public float y;
	public float z;
	public float w;
	public float d;
}
