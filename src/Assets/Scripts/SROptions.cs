using UnityEngine;

#if DEVELOPMENT_BUILD


#endif

public class SROptions
{
}
