/*
 * Combines several input signals element by element into one output signal, using the logic or
 * arithmetic operator chosen by Type. Process runs ProcessStart on the set and folds each output
 * position across the non-empty inputs in slot order. It then hands the single resulting DTSPData
 * to ProcessEnd, which publishes it. The element types of the running value and of each operand
 * decide the element type of the result.
 */
using System;
using GALRALIX.DT.Lib2.SP.Value;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.DT.Lib2.SP
{
  public class DTSPTransformExpression : DTSPTransform
  {
    protected DTSPTransformExpressionType type = DTSPTransformExpressionType.AND;
    public DTSPTransformExpression(IDSContext context):
      base(context)
            {
                NBOutSignals = 1;
            }

    public DTSPTransformExpression()
      : base()
            {
                NBOutSignals = 1;
            }

        /// <summary>
        /// No setup needed; reports success.
        /// </summary>
        public override int Init()
    {
      return 1;
    }

    public override int Process(DTSPData[] dataArray)
    {
      int ret = ProcessStart(dataArray);
      if (ret <= 0)
      {
        return ret;
      }
      // Output length is the largest input size; max stays 0 when every slot is null or empty.
      int max = 0;//计算输入数据最大值（描述每个输入的数据要求写成同样大小）
      for (int i = 0; i < dataArray.Length; i++)
      {
        if (dataArray[i] != null && max < dataArray[i].GetSize())
        {
          max = (int)dataArray[i].GetSize();
        }
      }
      DTSPData re = null;
      // With max 0, re stays null, so ProcessEnd receives [null], returns -1 and clears inProcess.
      if (max > 0)
      {
        re = new DTSPData(max);
        //计算每个数据
        for (int j = 0; j < max; j++)
        {
         
          DTSPNumber inter = null;
          DTSPNumber o = null;
          DTSPNumber n = null;
          //这一组数据

          for (int i = 0; i < dataArray.Length; i++)
          {
            if (dataArray[i] != null && dataArray[i].GetSize() > 0)//假设这不是一个空数据组
            {
              // The sample index is size / max * j in integer division, so an input shorter than
              // max gives 0 for every j and contributes only its first element, while an input of
              // length max gives j; e.g. with max 4, a size-2 input is read at 0, 0, 0, 0.
              o = (DTSPNumber)dataArray[i].GetValue(dataArray[i].GetSize() /max * j);
              // The first non-empty input seeds the running value; NOT negates only this seed.
              if (inter == null)//如果这是第一应开始的记录
              {
                if (type == DTSPTransformExpressionType.NOT)
                {
                  inter = new DTSPBool(!o.BoolVal);
                }
                else
                {
                  inter = o;
                }  
              }
              else if (inter != null && o != null)
              {
                if (type == DTSPTransformExpressionType.AND)
                {
                  n = new DTSPBool(inter.BoolVal && o.BoolVal);
                }
                else if (type == DTSPTransformExpressionType.OR)//类似于波形叠加
                {
                  n = new DTSPBool(inter.BoolVal || o.BoolVal);
                }
                else if (type == DTSPTransformExpressionType.XOR)
                {
                  // XOR combines the running value with the later input.
                  n = new DTSPBool(inter.BoolVal ^ o.BoolVal);
                }
                else if (type == DTSPTransformExpressionType.AND1)//达到满足效果的才会有
                {
                  // AND1 gates: it keeps the running value where the later input is true and gives
                  // 0 elsewhere, e.g. a running 5 with true gives 5, with false gives 0.
                  if (o.BoolVal)//达到满足效果的才会有
                  {
                    n = new DTSPDouble(inter.DoubleVal);
                  }
                  else
                  {
                    n = new DTSPDouble(0);
                  }
                }
                else if (type == DTSPTransformExpressionType.ADD)
                {
                  n = new DTSPDouble(inter.DoubleVal + o.DoubleVal);
                }
                else if (type == DTSPTransformExpressionType.SUBTRACT)
                {
                  n = new DTSPDouble(inter.DoubleVal - o.DoubleVal);
                }
                else if (type == DTSPTransformExpressionType.MULTIPLICAT)
                {
                  n = new DTSPDouble(inter.DoubleVal * o.DoubleVal);
                }
                else if (type == DTSPTransformExpressionType.DIV)
                {
                  n = new DTSPDouble(inter.DoubleVal / o.DoubleVal);
                }
                else if (type == DTSPTransformExpressionType.REMAIN)
                {
                  // The remainder is taken on the double values and then truncated to int, e.g.
                  // 7.5 % 2 = 1.5 gives 1.
                  n = new DTSPInt((int)(inter.DoubleVal % o.DoubleVal));
                }
                else
                {
                  // NOT and any type not listed leave n as the running value, so later inputs only
                  // change its element type through the conversion below.
                  n = inter;
                }
                // Logic results replace the running value directly; arithmetic results are
                // converted to the integer type of the operands, and for any other mix such as two
                // doubles the result is taken as it is.
                if (type == DTSPTransformExpressionType.AND ||
                  type == DTSPTransformExpressionType.OR ||
                  type == DTSPTransformExpressionType.XOR)
                {
                  inter = n;
                }
                else
                {
                  // E.g. DTSPInt 7 ADD DTSPInt 3 gives n as DTSPDouble 10, rebuilt here as DTSPInt
                  // 10; a DTSPBool with a DTSPByte gives a DTSPByte.
                  if (inter is DTSPByte && o is DTSPByte)
                  {
                    inter = new DTSPByte(n.ByteVal);
                  }
                  else if (inter is DTSPInt && o is DTSPInt)
                  {
                    inter = new DTSPInt(n.IntVal);
                  }
                  else if (inter is DTSPByte && o is DTSPInt)
                  {
                    inter = new DTSPInt(n.IntVal);
                  }
                  else if (inter is DTSPInt && o is DTSPByte)
                  {
                    inter = new DTSPInt(n.IntVal);
                  }
                  else if (inter is DTSPBool && o is DTSPInt)
                  {
                    inter = new DTSPInt(n.IntVal);
                  }
                  else if (inter is DTSPInt && o is DTSPBool)
                  {
                    inter = new DTSPInt(n.IntVal);
                  }
                  else if (inter is DTSPBool && o is DTSPByte)
                  {
                    inter = new DTSPByte(n.ByteVal);
                  }
                  else if (inter is DTSPByte && o is DTSPBool)
                  {
                    inter = new DTSPByte(n.ByteVal);
                  }
                  else
                  {
                    inter = n;
                  }
                }
              }
            }
          }
          // Every position gets a value, because max > 0 means at least one input is non-empty and
          // seeds inter.
          re.SetValue(j, inter);
        }
      }
      // The result is always a one-slot set, matching the NBOutSignals of 1 set in the
      // constructors.
      DTSPData[] dra = new DTSPData[1];
      dra[0] = re;
      ret = ProcessEnd(dra);
      if (ret <= 0)
      {
        return ret;
      }
      return 1;
    }

    /// <summary>
    /// 计算类型
    /// </summary>
    [System.ComponentModel.DefaultValue(DTSPTransformExpressionType.AND)]
    public DTSPTransformExpressionType Type
    {
      get
      {
        return this.type;
      }
      set
      {
        this.type = value;
      }
    }
  }
}
