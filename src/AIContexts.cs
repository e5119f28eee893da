/*
 * Turns a context name into a fresh, empty holder object for behaviour code to fill and read.
 * GetContext parses the string against the private AIContextType names and picks one of three
 * nested holder classes.
 */
using System;

public class AIContexts : BehaviourContexts
{
    public AIContexts()
    {

    }

    /// <summary>
    /// The string must match an AIContextType name exactly, or Enum.Parse throws. A numeric string
    /// such as "7" parses to a value no branch matches, so null is returned. The holder comes back
    /// with default fields: Tick 0, StrategyId 0, StrategyIds null.
    /// </summary>
    public override object GetContext(string contextStr)
    {
        AIContextType cType = (AIContextType)(Enum.Parse(typeof(AIContextType), contextStr));
        if (cType == AIContextType.TICK_RECORD)
        {
            return new AIContext_TickRecord();
        }
        else if (cType == AIContextType.STRATEGY_ID)
        {
            return new AIContext_StrategyId();
        }
        else if (cType == AIContextType.STRATEGY_IDS_GROUP)
        {
            return new AIContext_StrategyIdsGroup();
        }
        return null;
    }

    public class AIContext_TickRecord
    {
        public long Tick;

        public AIContext_TickRecord()
        {
            
        }
    }

    public class AIContext_StrategyId
    {
        public int StrategyId;

        public AIContext_StrategyId()
        {
            
        }
    }

    public class AIContext_StrategyIdsGroup
    {
        public int[] StrategyIds;

        public AIContext_StrategyIdsGroup()
        {
            
        }
    }

    private enum AIContextType
    { 
        TICK_RECORD,//在计时器上标记阶段,@context: AIContext_TickRecord
        STRATEGY_ID,//获取战略点存在标识等,@context: AIContext_StrategyId
        STRATEGY_IDS_GROUP,//获取战略组最小值最大值等，@context: AIContext_StrategyIdsGroup
    }
}
