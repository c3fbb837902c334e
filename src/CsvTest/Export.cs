namespace CsvTest
{
  /// <summary>
  /// Created by Transformar! (buscarToolStripMenuItem_Click), which calls nothing on it.
  /// </summary>
  public class Export
  {
  }
}
