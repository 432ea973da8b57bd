/*
 * Stores an icon, a title and titled text sections with link text and URLs as a Unity asset.
 */
using UnityEditor;
using UnityEngine;


public class Readme : ScriptableObject
{
	public Texture2D icon;
	public string title;
	public Section[] sections;
	public bool loadedLayout;
	
	[System.Serializable]
	public class Section
	{
		public string heading, text, linkText, url;
	}
}
