/*
 * Holds a single value of the chosen type in its public result field.
 */
namespace VellaLix.Utils.Common
{
    public class ResultWrapper<ResultT>
    {
        public ResultT result;
    }
}
