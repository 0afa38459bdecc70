/*
 * Property attribute that only carries a replacement name string in NewName.
 */
using UnityEngine;

public class RenameAttribute : UnityEngine.PropertyAttribute
{
  public string NewName { get; private set; }

  public RenameAttribute(string name)
  {
    NewName = name;
  }
}
