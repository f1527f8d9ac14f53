namespace App.Sorting {
  using System;
  using System.Collections;
  using System.Windows.Forms;

/// <summary>
/// ListViewColumnSorter : 해당 리스트뷰의 컬럼을 정렬함
/// </summary>
public class ListViewColumnSorter : IComparer {
  /// <summary>
  /// Sorts ListView items by one column, treating its text as text, an integer or a date.
  /// </summary>
  private int columnIndex;
  private SortOrder sortOrder;
  private SortType sortType;
  private SortType[]   sortTypes;
  
  public int ColumnIndex {
    get {return columnIndex;}
    set {
      // Assigning the same column again flips Ascending and Descending; None stays None.
      if (columnIndex == value) {
        if (sortOrder == SortOrder.Ascending) sortOrder = SortOrder.Descending;
        else if (sortOrder == SortOrder.Descending) sortOrder = SortOrder.Ascending;
      }
      else {
        // A different column always starts ascending.
        sortOrder = SortOrder.Ascending;
      }
      columnIndex = value;
    }
  }
  public SortOrder SortOrder { get {return sortOrder;} set {sortOrder = value;} }
  public SortType SortColumnType { get { return sortType;} set {sortType = value;} }
  public SortType[] SortTypes { set {sortTypes = value;} }
  public ListViewColumnSorter(int index, SortOrder order, SortType type) {
    columnIndex = index;
    sortOrder = order;
    sortType = type;
  }
  public ListViewColumnSorter() {
    columnIndex = 0;
    sortOrder = SortOrder.Ascending;
    sortType = SortType.Text;
  }
  /// <summary>
  /// Compares by column according to the column's sort type.
  /// Numeric columns use int.TryParse(),
  /// date columns use DateTime.Parse(),
  /// text columns use string.Compare()
  /// </summary>
  /// <param name="x"></param>
  /// <param name="y"></param>
  /// <returns></returns>
  public int Compare (Object x, Object y) {
    int compareResult = 0;
    ListViewItem listItemX = (ListViewItem) x;
    ListViewItem listItemY = (ListViewItem) y;
    // use the column's own sort type when one is given for it
    if (sortTypes != null && sortTypes.Length > columnIndex)
      sortType = sortTypes[columnIndex];

    switch (sortType) {

    // ListItem이 string type일 경우
    case SortType.Text:	
      compareResult = string.Compare(listItemX.SubItems[columnIndex].Text, listItemY.SubItems[columnIndex].Text);
      break;

    // ListItem이 integer type일 경우
    case SortType.Numeric:	
      // Blank or non-integer text sorts as int.MinValue, so it comes first when ascending.
      compareResult = safetyInt(listItemX.SubItems[columnIndex].Text).CompareTo(safetyInt(listItemY.SubItems[columnIndex].Text));
      break;

    // ListItem이 datetime type일 경우
    case SortType.Date:	
      // Blank or unparsable dates sort as DateTime.MinValue, so they come first when ascending.
      compareResult = DateTime.Compare(safetyDate(listItemX.SubItems[columnIndex].Text), safetyDate(listItemY.SubItems[columnIndex].Text));
      break;
    }


    // Descending negates the result; None makes all items compare equal.
    if (sortOrder == SortOrder.Descending)
      compareResult = -compareResult;
    else if(sortOrder == SortOrder.None)
      compareResult = 0;
    return compareResult;
  }

  // DateTime type의 ListItem이 "" 값을 가질때, DateTime의 형식을 갖는 다른 값과 정렬하여 비교하면 에러발생
  // 따라서 비교하기 전에 안전하게 ""값을 MinValue으로 바꿔서 리턴한다.
  private DateTime safetyDate(string anValue) {
    if (anValue == string.Empty) {
      return DateTime.MinValue;
    }
    try {
      return DateTime.Parse(anValue);
    } catch {
      return DateTime.MinValue;
    }
  }

  private int safetyInt(string anValue) {
    int value;
    return int.TryParse(anValue, out value) ? value : int.MinValue;
  }

  public enum SortType : int {
    Text = 0,
    Numeric = 1,
    Date = 2,
  }
}
}
