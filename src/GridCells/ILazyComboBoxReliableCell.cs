/*
 * Contract for cells that expose LazyDataSource and LazyValue as untyped read-write properties.
 */
namespace RenteTia.GridCells
{
    public interface ILazyComboBoxReliableCell
    {
        object LazyDataSource { get; set; }
        object LazyValue { get; set; }
    }
}
