namespace pelvodex.swig {

public enum eMouseState {
  MS_Free,
  MS_Push,
  MS_Hold,
}

/// <summary>
/// Same values as pelvodex.InputMethodCursorAttribute, which InputMethod casts it to.
/// </summary>
public enum eImCursorAttribute {
  Input,
  Converted,
  NotConverted,
  TargetConverted,
}

public enum DrawingObject3DType {
  Model,
  Terrain,
  ShallowFog,
  Sprite,
  Line,
}

public enum SpriteRenderer3DStage {
  Background,
  Foreground,
}

}
