/*
 * Event payload that names the updated data source and a span of changed rows, given as a first
 * row index and a count; the source is fixed at construction, while both numbers stay publicly
 * settable.
 */
namespace Cocktail.Model.Data;

public class DataSourceUpdatedEventArgs : System.EventArgs
{
    private DataSource m_dataSource;

    private int m_firstRowChanged;

    private int m_numRowsChanged;

    public DataSourceUpdatedEventArgs(DataSource dataSource, int firstRow, int numRows)
    {
        DataSource = dataSource;
        FirstRowChanged = firstRow;
        NumRowsChanged = numRows;
    }

    public DataSource DataSource { get => m_dataSource; private set => m_dataSource = value; }
    public int FirstRowChanged { get => m_firstRowChanged; set => m_firstRowChanged = value; }
    public int NumRowsChanged { get => m_numRowsChanged; set => m_numRowsChanged = value; }
}
