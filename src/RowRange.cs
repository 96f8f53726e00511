using System;

namespace Exports.Excel
{
    /// <summary>
    /// Инкапсулирует информацию о некотором диапазоне строк, согласно измерению
    /// </summary>
    public class RowRange : IEquatable<RowRange>
    {
        /// <summary>
        /// Номер строки, начиная с которой диапазон данных принадлежит измерению
        /// </summary>
        private int firstRow;
        /// <summary>
        /// Номер строки, заканчивая которой диапазон данных принадлежит измерению
        /// </summary>
        private int lastRow;
        /// <summary>
        /// Измерение, которому принадлежит диапазон строк с <see cref="firstRow"/> по <see cref="lastRow"/>
        /// </summary>
        private int dimention;

        /// <summary>
        /// Номер строки, начиная с которой диапазон данных принадлежит измерению
        /// </summary>
        public int FirstRow { get { return firstRow; } }
        /// <summary>
        /// Номер строки, заканчивая которой диапазон данных принадлежит измерению
        /// </summary>
        public int LastRow { get { return lastRow; } }
        /// <summary>
        /// Измерение, которому принадлежит диапазон строк с <see cref="firstRow"/> по <see cref="lastRow"/>
        /// </summary>
        public int Dimention { get { return dimention; } }
        /// <summary>
        /// Длина диапазона строк с <see cref="firstRow"/> по <see cref="lastRow"/>
        /// </summary>
        public int Length { get { return lastRow - firstRow; } }

        /// <summary>
        /// Конструктор диапазона строк
        /// </summary>
        /// <param name="dimention">измерение строк</param>
        /// <param name="firstRow">начало диапзона строк</param>
        /// <param name="lastRow">конец диапазона строк</param>
        public RowRange(int dimention, int firstRow, int lastRow)
        {
            // Rows are zero-based and a range may be empty: firstRow equal to lastRow gives Length
            // 0.
            if (dimention < 0) { throw new ArgumentOutOfRangeException("dimention", "Аргумент не может быть меньше 0"); }
            if (firstRow < 0 || lastRow < 0) { throw new ArgumentOutOfRangeException("firstRow/lastRow", "Аргументы не могут быть меньше 0"); }
            if (firstRow > lastRow) { throw new Exception("lastRow должна быть >= firstRow"); }

            this.dimention = dimention;
            this.firstRow = firstRow;
            this.lastRow = lastRow;
        }

        /// <summary>
        /// Диапазон строк в формате:
        /// {Измерение}({Начальная строка}:{Конечная строка})
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}({1}:{2})", dimention, firstRow, lastRow);
        }

        /// <summary>
        /// Сместить диапазон на определенное значение
        /// </summary>
        /// <param name="value">
        /// Величина на которую нужно сместить диапазон.
        /// Если {@code value} отрицательное и его значение больше {@code firstRow},
        /// то {@code value} = -{@code firstRow}
        /// </param>
        public void ShiftOn(int value)
        {
            // A negative shift is capped so firstRow stops at 0; for range 2:5 a shift of -4
            // becomes -2 and gives 0:3, keeping the length.
            if (-value > firstRow) { value = -firstRow; }
            firstRow += value;
            lastRow += value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            RowRange objAsRowRange = obj as RowRange;
            return Equals(objAsRowRange);
        }

        public override int GetHashCode()
        {
            // Hash follows the same three fields that Equals compares, so equal ranges hash alike;
            // the range is mutable, so a ShiftOn after insertion into a hash set loses it.
            return ToString().GetHashCode();
        }

        public bool Equals(RowRange other)
        {
            if (other == null) { return false; }
            return this.dimention == other.dimention &&
                    this.firstRow == other.firstRow &&
                    this.lastRow == other.lastRow;
        }

        public static bool operator ==(RowRange r1, RowRange r2)
        {
            if (ReferenceEquals(r1, null) && ReferenceEquals(r2, null)) { return true; }
            // Only r2 is non-null here, and Equals(null) returns false.
            if (ReferenceEquals(r1, null)) { return r2.Equals(r1); }
            return r1.Equals(r2);
        }

        public static bool operator !=(RowRange r1, RowRange r2)
        {
            return !(r1 == r2);
        }
    }
}
