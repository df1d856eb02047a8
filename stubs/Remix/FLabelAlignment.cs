// Plain stand-in for the sprite library's label alignment.
public enum FLabelAlignment
{
    Center,
    Left

}
