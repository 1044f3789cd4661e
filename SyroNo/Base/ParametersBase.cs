/*
 * Empty base that FunctionBase parameter types must derive from.
 */
namespace SyroNo.Base;

public class ParametersBase
{

}
