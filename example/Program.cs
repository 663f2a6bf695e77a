// The start: builds the scene, then plays standard input, one frame a line (see README.md), and
// prints the status after each line. End of input ends it.
using System;
using GGJ2022.Prototype.Example;

var hScene = new PrototypeScene();
for (string strLine; (strLine = Console.ReadLine()) != null;)
{
    try
    {
        hScene.Play(strLine);
    }
    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("? " + strLine + ": " + e.Message);
        continue;
    }
    Console.WriteLine(hScene.Status());
}
hScene.Unload();
