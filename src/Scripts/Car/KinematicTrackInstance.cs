/*
 * Builds a path from start to end out of three cubic Bezier curves shaped by a PropKinematicTrack:
 * points 0-3 for the start, 3-6 for the middle, and 9-6 for the end, traced backwards. They share
 * ten control points. The constructor measures each curve and records cumulative, normalised
 * arc-length tables at 100 evenly spaced curve parameters. GetPoint(float) maps a fraction of the
 * total length onto the right curve and inverts that curve's table to find the Bezier parameter,
 * so equal steps in t move roughly equal distances.
 */
using UnityEngine;

public class KinematicTrackInstance
{
    /// <summary>
    /// Number of samples per arc-length table, giving 99 parameter steps of 1/99 each.
    /// </summary>
    const int                   lengthMapCount  = 100;
    private float               m_lengthStart;  //metres
    private float               m_lengthMiddle; //metres
    private float               m_lengthEnd;    //metres

    /// <summary>
    /// Share of GetLength() taken by the start curve, as a fraction from 0 to 1. The middle curve
    /// gets whatever remains after the start and end shares.
    /// </summary>
    private float               m_factorStart;  //percentage
    private float               m_factorEnd;    //percentage
    private Vector3[]           m_points        = new Vector3[10];
    /// <summary>
    /// Entry i holds the cumulative length from the curve's first point up to parameter i/99,
    /// divided by that curve's measured length.
    /// </summary>
    private float[]             lengthMapStart  = new float[lengthMapCount];
    private float[]             lengthMapMiddle = new float[lengthMapCount];
    private float[]             lengthMapEnd    = new float[lengthMapCount];

    //--------------------------------------------------------------------------------
    public KinematicTrackInstance( PropKinematicTrack track, Vector3 start, Vector3 end )
    {
        // Unit direction from start to end, including any height difference. The y of each point
        // built along it is then replaced with an absolute height.
        Vector3 trackDir    = ( end - start ).normalized;

        // ----- START -----
        {
            m_points[ 0 ] = start;
            // Each track pair gives x as a distance along trackDir and y as an absolute height;
            // point 3 ends the start curve at m_trackHeight.
            m_points[ 3 ] = start + trackDir * track.m_startDistanceWorld;
            m_points[ 3 ].y = track.m_trackHeight;
            m_points[ 1 ] = m_points[ 0 ] + trackDir * track.m_startP1.x;
            m_points[ 1 ].y = track.m_startP1.y;
            m_points[ 2 ] = m_points[ 0 ] + trackDir * track.m_startP2.x;
            m_points[ 2 ].y = track.m_startP2.y;

            m_lengthStart = MathExtensions.GetBezierLength( m_points[ 0 ], m_points[ 1 ], m_points[ 2 ], m_points[ 3 ], 25 );
        }

        // ----- END -----
        {
            // The end curve is laid out from end backwards, so its parameter 0 is at end and 1 is
            // at point 6.
            m_points[ 9 ] = end;
            m_points[ 6 ] = end - trackDir * track.m_endDistanceWorld;
            m_points[ 6 ].y = track.m_trackHeight;
            m_points[ 8 ] = m_points[ 9 ] - trackDir * track.m_endP1.x;
            m_points[ 8 ].y = track.m_endP1.y;
            m_points[ 7 ] = m_points[ 9 ] - trackDir * track.m_endP2.x;
            m_points[ 7 ].y = track.m_endP2.y;

            m_lengthEnd = MathExtensions.GetBezierLength( m_points[ 9 ], m_points[ 8 ], m_points[ 7 ], m_points[ 6 ], 25 );
        }

        // ----- MID -----
        {
            // Point 4 is measured from start and point 5 back from end, not from the middle
            // curve's own endpoints 3 and 6.
            m_points[ 4 ] = m_points[ 0 ] + trackDir * track.m_midP1.x;
            m_points[ 4 ].y = track.m_midP1.y;
            m_points[ 5 ] = m_points[ 9 ] - trackDir * track.m_midP2.x;
            m_points[ 5 ].y = track.m_midP2.y;

            m_lengthMiddle = MathExtensions.GetBezierLength( m_points[ 3 ], m_points[ 4 ], m_points[ 5 ], m_points[ 6 ], 50 ); 
        }

        // Example: curve lengths of 2, 6 and 2 give a total of 10, so m_factorStart and
        // m_factorEnd are both 0.2.
        m_factorStart = m_lengthStart / GetLength();
        m_factorEnd = m_lengthEnd / GetLength();

        lengthMapStart[ 0 ] = lengthMapMiddle[ 0 ] = lengthMapEnd[ 0 ] = 0;
        float deltaLength = 1.0f / ( lengthMapCount - 1 );
        // Sums straight chord lengths between consecutive samples, filling all three tables in one
        // pass.
        for( int i = 1; i < lengthMapCount; ++i )
        {
            lengthMapStart[ i ]     = lengthMapStart[ i - 1 ]   + Vector3.Distance( MathExtensions.GetBezierPoint( m_points[ 0 ], m_points[ 1 ], m_points[ 2 ], m_points[ 3 ], ( i - 1 ) * deltaLength ),
                                                                                    MathExtensions.GetBezierPoint( m_points[ 0 ], m_points[ 1 ], m_points[ 2 ], m_points[ 3 ], ( i ) * deltaLength ) );
            lengthMapEnd[ i ]       = lengthMapEnd[ i - 1 ]     + Vector3.Distance( MathExtensions.GetBezierPoint( m_points[ 9 ], m_points[ 8 ], m_points[ 7 ], m_points[ 6 ], ( i - 1 ) * deltaLength ),
                                                                                    MathExtensions.GetBezierPoint( m_points[ 9 ], m_points[ 8 ], m_points[ 7 ], m_points[ 6 ], ( i ) * deltaLength ) );
            lengthMapMiddle[ i ]    = lengthMapMiddle[ i - 1 ]  + Vector3.Distance( MathExtensions.GetBezierPoint( m_points[ 3 ], m_points[ 4 ], m_points[ 5 ], m_points[ 6 ], ( i - 1 ) * deltaLength ),
                                                                                    MathExtensions.GetBezierPoint( m_points[ 3 ], m_points[ 4 ], m_points[ 5 ], m_points[ 6 ], ( i ) * deltaLength ) );
        }

        for( int i = 0; i < lengthMapCount; ++i )
        {
            lengthMapStart[ i ] /= m_lengthStart;
            lengthMapMiddle[ i ] /= m_lengthMiddle;
            lengthMapEnd[ i ] /= m_lengthEnd;
        }
    }

    //--------------------------------------------------------------------------------
    public Vector3 GetPoint( int index )
    {
        return m_points[ index ];
    }

    //--------------------------------------------------------------------------------
    public float GetLength()
    {
        return m_lengthStart + m_lengthMiddle + m_lengthEnd;
    }

    //--------------------------------------------------------------------------------
    public Vector3 GetPoint( float t )
    {
        float deltaLength   = 1.0f / ( lengthMapCount - 1 );
        if( t <= m_factorStart )
        {
            for( int i = 1; i < lengthMapCount; ++i )
            {
                // Linear search for the first sample whose normalised length reaches the target;
                // the previous sample brackets the target from below.
                if( lengthMapStart[ i ] >= t / m_factorStart )
                {
                    float localT = Mathf.InverseLerp( lengthMapStart[ i - 1 ], lengthMapStart[ i ], t / m_factorStart );
                    // Converts the bracket back to a curve parameter: a target halfway between
                    // entries 10 and 11 gives (10 + 0.5) / 99, about 0.106.
                    return MathExtensions.GetBezierPoint( m_points[ 0 ], m_points[ 1 ], m_points[ 2 ], m_points[ 3 ], ( i - 1 ) * deltaLength + localT * deltaLength );
                }
            }
            // Reached only when no table entry reaches the target; the local fraction is then used
            // directly as the curve parameter.
            return MathExtensions.GetBezierPoint( m_points[ 0 ], m_points[ 1 ], m_points[ 2 ], m_points[ 3 ], t / m_factorStart );
        }

        if( t >= 1.0f - m_factorEnd )
        {
            for( int i = 1; i < lengthMapCount; ++i )
            {
                // Uses the fraction of length left to end, because the end curve runs backwards.
                if( lengthMapEnd[ i ] >= ( 1.0f - t ) / m_factorEnd )
                {
                    float localT = Mathf.InverseLerp( lengthMapEnd[ i - 1 ], lengthMapEnd[ i ], ( 1.0f - t ) / m_factorEnd );
                    return MathExtensions.GetBezierPoint( m_points[ 9 ], m_points[ 8 ], m_points[ 7 ], m_points[ 6 ], ( i - 1 ) * deltaLength + localT * deltaLength );
                }
            }
            return MathExtensions.GetBezierPoint( m_points[ 9 ], m_points[ 8 ], m_points[ 7 ], m_points[ 6 ], ( 1.0f - t ) / m_factorEnd );
        }

        for( int i = 1; i < lengthMapCount; ++i )
        {
            // Rescales t into the middle curve's share, which lies between m_factorStart and 1 -
            // m_factorEnd.
            if( lengthMapMiddle[ i ] >= ( t - m_factorStart ) / ( 1.0f - m_factorStart - m_factorEnd ) )
            {
                float localT = Mathf.InverseLerp( lengthMapMiddle[ i - 1 ], lengthMapMiddle[ i ], ( t - m_factorStart ) / ( 1.0f - m_factorStart - m_factorEnd ) );
                return MathExtensions.GetBezierPoint( m_points[ 3 ], m_points[ 4 ], m_points[ 5 ], m_points[ 6 ], ( i - 1 ) * deltaLength + localT * deltaLength );
            }
        }
        return MathExtensions.GetBezierPoint( m_points[ 3 ], m_points[ 4 ], m_points[ 5 ], m_points[ 6 ], ( t - m_factorStart ) / ( 1.0f - m_factorStart - m_factorEnd ) );
    }
}
