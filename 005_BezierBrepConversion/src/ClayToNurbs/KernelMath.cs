// The kernel's math namespace, which Brep.cs imports. Nothing of this part calls into it, so it
// holds no type here; declared in the kernel itself, a namespace ClayKernel.Math would hide
// System.Math from the kernel's own code.
namespace ClayKernel.Math
{
}
