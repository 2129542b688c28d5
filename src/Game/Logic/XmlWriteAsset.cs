using UnityEngine;

namespace Game.Logic {
/// <summary>
/// Plain holder with no behaviour; all three fields start as null.
/// </summary>
public class XmlWriteAsset
{
  public string targetFile;
  public string target;
  public byte[] content;

}//end of class
}//end of namespace
