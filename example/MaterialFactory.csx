// MaterialFactory's example: a caller's part, for Mono's csharp shell (the README gives the command).
using UnityEngine;
using UnityEngine.PostProcessing;

var factory = new MaterialFactory();
var texture = factory.Get("Unlit/Texture");
var standard = factory.Get("Standard");
System.Console.WriteLine(texture.name + ", " + standard.name);
System.Console.WriteLine("the repeat is the same material: " + ReferenceEquals(texture, factory.Get("Unlit/Texture")));
factory.Dispose();
Engine.Frame();
System.Console.WriteLine("gone after a frame: " + (texture == null && standard == null));
