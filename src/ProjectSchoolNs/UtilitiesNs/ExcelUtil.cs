/*
 * Extension helpers over NPOI workbooks that fetch a sheet, row or cell by name or index and
 * create it when absent, reporting creation through isNew. They also provide typed cell writers
 * and a reader that turns any cell into a string. Callers chain them from workbook to sheet to row
 * to cell.
 */
using NPOI.SS.UserModel;

namespace ProjectSchoolNs.UtilitiesNs
{
    public static class ExcelUtil
    {
        public static ISheet GetOrCreateSheet(this IWorkbook workbook, string name, out bool isNew)
        {
            // isNew stays false when the sheet already exists, so callers can initialise only
            // freshly created sheets.
            isNew = false;
            ISheet sheet = workbook.GetSheet(name);
            if (sheet == null)
            {
                sheet = workbook.CreateSheet(name);
                isNew = true;
            }
            return sheet;
        }

        public static IRow GetOrCreateRow(this ISheet sheet, int rowNum, out bool isNew)
        {
            isNew = false;
            IRow row = sheet.GetRow(rowNum);
            if (row == null)
            {
                row = sheet.CreateRow(rowNum);
                isNew = true;
            }
            return row;
        }

        public static IRow CreateNewRow(this ISheet sheet)
        {
            // Appends after the last row NPOI reports, so it does not fill gaps between existing
            // rows.
            return sheet.CreateRow(sheet.LastRowNum + 1);
        }

        public static ICell GetOrCreateCell(this IRow row, int cellNum, out bool isNew)
        {
            isNew = false;
            ICell cell = row.GetCell(cellNum);
            if (cell == null)
            {
                cell = row.CreateCell(cellNum);
                isNew = true;
            }
            return cell;
        }
        
        public static ICell UpdateCellValue(this IRow row, int cellNum, string value, out bool isNew)
        {
            isNew = false;
            ICell cell = row.GetCell(cellNum);
            if (cell == null)
            {
                cell = row.CreateCell(cellNum);
                isNew = true;
            }
            // The cell type is set before the value, so an existing cell of another type is
            // converted and then overwritten.
            cell.SetCellType(CellType.String);
            cell.SetCellValue(value);
            return cell;
        }
        
        public static ICell UpdateCellValue(this IRow row, int cellNum, bool value, out bool isNew)
        {
            isNew = false;
            ICell cell = row.GetCell(cellNum);
            if (cell == null)
            {
                cell = row.CreateCell(cellNum);
                isNew = true;
            }
            cell.SetCellType(CellType.Boolean);
            cell.SetCellValue(value);
            return cell;
        }

        public static string GetStringValueSafe(this ICell cell)
        {
            // Expects a non-null cell. Numeric cells use ToString of the double, and formula cells
            // return the formula text rather than its result. Blank, error and any other types
            // return an empty string.
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    return cell.NumericCellValue.ToString();
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Formula:
                    return cell.CellFormula;
                case CellType.Boolean:
                    return cell.BooleanCellValue.ToString();
            }

            return "";
        }

        public static ICell UpdateCellValue(this IRow row, int cellNum, int value, out bool isNew)
        {
            isNew = false;
            ICell cell = row.GetCell(cellNum);
            if (cell == null)
            {
                cell = row.CreateCell(cellNum);
                isNew = true;
            }
            cell.SetCellType(CellType.Numeric);
            // The int goes through the numeric cell setter, so it is stored as a number.
            cell.SetCellValue(value);
            return cell;
        }
    }
}
