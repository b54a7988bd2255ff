using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;
using System.Linq;

public class MeshBakeContext : MonoBehaviour
{

  public const int TextureMapCount = 4;

  public TextureType MainTextureType;

  // GameObject List is what drives the Baking
  public GameObject[] InputObjects;

  public int MainAtlasSize = 2048;

  // Names of Baked Targets, used when all baked into 1.
  public List<string> TargetNames = new List<string>();

  // Info about the Target Materials
  public TextureMapData[] TextureMaps = new TextureMapData[TextureMapCount];

  // Inputs
  public List<MeshData> Meshes = new List<MeshData>();

  // In Path Editor, hold all materials used on this object
  public List<MaterialInfo> Materials = new List<MaterialInfo>();

  /// <summary>
  /// Keeps TextureMapCount maps in the array; only map 0 bakes by default.
  /// </summary>
  public MeshBakeContext()
  {
    for (int i = 0; i < TextureMapCount; ++i)
    {
      TextureMaps[i] = new TextureMapData();
    }
    TextureMaps[0].Bake = true;
  }

  public string GetBakedObjectName(string Fallback = "Merged Objects")
  {
    var NewName = Fallback;
    // Up to 6 names are joined, for example "A-B (Baked)"; more than that uses the fallback name.
    if (TargetNames.Count <= 6)
    {
      NewName = string.Join("-", TargetNames.ToArray()) + " (Baked)";
    }
    return NewName;
  }
}

//------------------------------------------------------
[System.Serializable]
public class TextureData
{
  public Texture2D Texture;
  public float SizeRatio;
  public bool AddPadding = true;
};

//------------------------------------------------------
// Needed for serialization surrounding textures in multi-dimensional array
[System.Serializable]
public class MaterialInfo
{
  public Texture2D[] Textures = new Texture2D[MeshBakeContext.TextureMapCount];

  /// <summary>
  /// Two infos are equal when every texture slot holds the same texture reference.
  /// </summary>
  public override bool Equals(System.Object Obj)
  {
    // If parameter is null return false.
    if (Obj == null || GetType() != Obj.GetType())
    {
      return false;
    }

    MaterialInfo Other = (MaterialInfo)Obj;

    if (Other.Textures.Length != Textures.Length)
    {
      return false;
    }
    for (int i = 0; i < MeshBakeContext.TextureMapCount; ++i)
    {
      if (Other.Textures[i] != Textures[i])
        return false;
    }
    return true;
  }

  public override int GetHashCode()
  {
    int hash = 0;
    for (int i = 0; i < MeshBakeContext.TextureMapCount; ++i)
    {
      if (null != Textures[i])
      {
        // Multiplying by the slot number makes the same texture in different slots hash
        // differently.
        hash ^= Textures[i].GetHashCode()*(i+1);
      }
    }
    return hash;
  }
}

//------------------------------------------------------
// Data about a Textures Maps
[System.Serializable]
public class TextureMapData : ISerializationCallbackReceiver
{
  // Array for serialization
  public TextureData[] SerializedTextures;
  // Dictionary is used for run-time
  [System.NonSerialized]
  public Dictionary<Texture2D, TextureData> Textures = new Dictionary<Texture2D, TextureData>();
  public Texture2D AtlasTexture;
  public bool Bake;

  public int Size;

  /// <summary>
  /// Prepare for Serialization by converting Dictionary to Array. List didn't work
  /// </summary>
  void ISerializationCallbackReceiver.OnBeforeSerialize()
  {
    // Dictionaries are not serialized by Unity, so the values are copied to an array.
    SerializedTextures = new TextureData[Textures.Count];
    int Index = 0;
    foreach (var Texture in Textures)
    {
      SerializedTextures[Index++] = Texture.Value;
    }
  }

  //------------------------------------------------------
  /// <summary>
  /// Prepare for Runtime by converting Array to Dictionary
  /// </summary>
  void ISerializationCallbackReceiver.OnAfterDeserialize()
  {
    Textures.Clear();
    if (null != SerializedTextures)
    {
      foreach (var Data in SerializedTextures)
      {
        // Keys come from each entry's texture; a duplicate or null texture makes Add throw.
        Textures.Add(Data.Texture, Data);
      }
    }
  }
}

//------------------------------------------------------
[System.Serializable]
public class MeshData
{
  public Matrix4x4 RelativeTransform;
  public Mesh Mesh;
  public MaterialInfo[] Materials;
  public MeshRenderer MeshRenderer;
}

namespace ExtensionMethods
{
  public static class ListExtension
  {
    /// <summary>
    /// Splits the list into chunks of chunkSize in order; for example 5 items with size 2 gives
    /// [2,2,1], and an empty source gives one empty chunk.
    /// </summary>
    public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
    {
      var Result = new List<List<T>>();

      var pos = 0;
      var innerList = new List<T>();
      foreach (var s in source)
      {
        if (pos++ == chunkSize)
        {
          Result.Add(innerList);
          innerList = new List<T>();
          pos = 1;
        }
        innerList.Add(s);
      }
      Result.Add(innerList);

      return Result;
    }

    public static bool IsInRange<T>(this List<T> source, int index)
    {
      return index < source.Count && index >= 0;
    }
  }
}
