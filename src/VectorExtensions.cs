/*
 * Extension methods that replace one component of a Vector3 or Color variable in place. They take
 * the value by ref, so they work only on variables, not on properties such as transform.position.
 */
using UnityEngine;
public static class VectorExtensions {
    static public void SetX( this ref Vector3 vector, float x ) {
        vector = new Vector3( x, vector.y, vector.z );
    }
    static public void SetY( this ref Vector3 vector, float y ) {
        vector = new Vector3( vector.x, y, vector.z );
    }
    static public void SetZ( this ref Vector3 vector, float z ) {
        vector = new Vector3( vector.x, vector.y, z );
    }
    /// <summary>
    /// The Add methods build on the setters: v = (1,2,3) followed by v.AddX(2) becomes (3,2,3).
    /// </summary>
    static public void AddX( this ref Vector3 vector, float x ) {
        vector.SetX( x + vector.x);
    }
    static public void AddY( this ref Vector3 vector, float y ) {
        vector.SetY( y + vector.y);
    }
    static public void AddZ( this ref Vector3 vector, float z ) {
        vector.SetZ( z + vector.z);
    }

    /// <summary>
    /// The colour setters keep the other three channels, including alpha.
    /// </summary>
    static public void SetR( this ref Color color, float r ) {
        color =  new Color( r, color.g, color.b, color.a );
    }
    static public void SetG( this ref Color color, float g ) {
        color =  new Color( color.r, g, color.b, color.a );
    }
    static public void SetB( this ref Color color, float b ) {
        color = new Color( color.r, color.g, b, color.a );
    }
    static public void SetA( this ref Color color, float a ) {
        color =  new Color( color.r, color.g, color.b, a );
    }
}
