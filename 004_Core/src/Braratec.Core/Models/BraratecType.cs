/*
 * Lists three kinds, Camera, Booth and Record; Camera is zero and so the default value.
 */
namespace Braratec.Core.Models;

public enum BraratecType
{
    Camera,
    Booth,
    Record
}
