/*
 * Scales monster HP by level as std times val raised to step, using big integers. A CONST flag
 * chooses between two formulas. The old formula splits large exponents so that each pow stays
 * within double range. The new one counts the exponent in thousandfold units and appends three
 * zeros per unit. The rate helpers go through decimal strings to reach double, trimming digits
 * first at very high levels.
 */
using System.Linq;
using System.Text;
using Core.BigInt;
using Core.Utils;
using TBL;

public static class MonsterUtil
{
    //몬스터 HP에 대한 추가 계산을 별도로 수행한다. (에디터에서 수식 입력 불가능)
    public static BigInteger GetMonsterHP(BigInteger hp, float increase, float lv)
    {
        // Level 1 is the base: step is lv - 1, so at lv 1 the result is hp times val to the power
        // 0.
        BigInteger calcedHP = CalculateByLevel(hp, increase, lv - 1);

        return calcedHP;
    }
    
    public static double GetMonsterHPRate(BigInteger now, BigInteger max, float increase, float lv)
    {
        BigInteger calculatedMonsterHp = CalculateByLevel(now, increase, lv - 1);
        BigInteger monsterMaxHp = CalculateByLevel(max, increase, lv - 1);

        // Both values are scaled by the same factor first, so the ratio differs from now / max
        // only by rounding in the scaling.
        return GetMonsterHPRate(calculatedMonsterHp, monsterMaxHp, lv);
    }
    
    public static double GetMonsterHPRate(BigInteger now, BigInteger max, float lv)
    {
        string limitedBignum = now.ToString();
        string limitedBignumMaxHp = max.ToString();
        // Below level 40000, both strings convert straight to double. Above it, both values are
        // first divided by 10 to the power of the max's digits beyond 30, so a 35-digit max
        // divides both by 10^5.
        if (lv < 40000)
        {
            double limitedRate = System.Convert.ToDouble(limitedBignum) / System.Convert.ToDouble(limitedBignumMaxHp);
            return limitedRate;
        }
        else
        {
            // 자리수 맞추기
            BigInteger targetNumber = new BigInteger(1);	//값 보정
            if (limitedBignumMaxHp.Length > 30)
            {
                int extraDigits = limitedBignumMaxHp.Length - 30;
                for (int i = 0; i < extraDigits; i++)
                {
                    targetNumber *= 10;
                }
            }

            BigInteger bi_now = now / targetNumber;
            BigInteger bi_max = max / targetNumber;

            double bigRate = System.Convert.ToDouble(bi_now.ToString()) / System.Convert.ToDouble(bi_max.ToString());

            return bigRate;
        }
    }

    public static BigInteger CalculateByLevel(BigInteger std, float val, float step)
    {
        // A growth factor of zero returns 0 at every step, including step 0.
        if (val == 0.0f)
        {
            return 0;
        }

        bool useNewFormula = false;
        // A missing key, or any value other than 1, keeps the old formula.
        if (Table.Manager.Inst.Reader.CONST.ContainsKey("USE_NEW_FORMULA"))
        {
            int v = (int)Table.Manager.Inst.Reader.CONST["USE_NEW_FORMULA"].Value;
            if (v == 1)
            {
                useNewFormula = true;
            }
        }

        if(useNewFormula)
        {
            BigInteger calculatedByLevelValueNew = GetCalculatedByLevelValueNew(std, val, step);
            return calculatedByLevelValueNew;
        }
        else
        {
            BigInteger calculatedByLevelValueOld = GetCalculatedByLevelValueOld(std, val, step);
            return calculatedByLevelValueOld;

        }
    }

    private static BigInteger GetCalculatedByLevelValueOld(BigInteger std, float val, float step)
    {
        if (step < 20000f)
        {
            double calcWalipos = System.Math.Pow(val, step);
            // The cast truncates val^step before the multiply. For example, val 1.5 and step 3
            // multiply std by 3, not 3.375.
            return std * (BigInteger)calcWalipos;
        }
        if (step < 80000f)
        {
            // Splits the exponent into two halves. For example, step 30001 uses 15000 and 15001.
            int firstHalfSteps = (int)System.Math.Floor(step / 2f);
            float secondHalfSteps = step - (float)firstHalfSteps;
            BigInteger firstHalfGrowth = new BigInteger((BigInteger)System.Math.Pow(val, (float)firstHalfSteps));
            BigInteger secondHalfGrowth = new BigInteger((BigInteger)System.Math.Pow(val, secondHalfSteps));
            return std * (firstHalfGrowth * secondHalfGrowth);
        }
        BigInteger scaledValue = new BigInteger(std);
        // Very high steps are split into about step/30000 equal chunks, each of which must fit in
        // a double. Floor drops the remainder of step / chunkCount.
        int chunkCount = (int)System.Math.Round(step / 30000f);
        int chunkSteps = (int)System.Math.Floor(step / (float)chunkCount);
        // Example: step 100000 gives 3 chunks of 33333 steps, so the product covers 99999 steps.
        BigInteger chunkGrowth = new BigInteger((BigInteger)System.Math.Pow(val, (float)chunkSteps));
        for (int i = 0; i < chunkCount; i++)
        {
            scaledValue *= chunkGrowth;
        }
        return scaledValue;
    }

    private static BigInteger GetCalculatedByLevelValueNew(BigInteger std, float val, float step)
    {
        StringBuilder strBuilder = new StringBuilder();

        // divideCount is the number of steps that multiply by 1000, the log base val of 1000. With
        // val 10 it is 3, so step 7 splits into 2 thousandfold units and a remainder of 1, giving
        // std times 10 followed by six zeros.
        double divideCount = System.Math.Log(1000, val);
        double truncatedStepVal = System.Math.Truncate(step / divideCount);
        double remainNum = step % divideCount;

        if (step == 0)
        {
            truncatedStepVal = 0;
            remainNum = 0;
        }

        BigInteger remainderScaledHp = std * (BigInteger)System.Math.Pow(val, remainNum);

        string[] hpNumParts = remainderScaledHp.ToString().Split('.');
        string lastHpNumStr = hpNumParts[0];

        strBuilder.Length = 0;
        strBuilder.Append(lastHpNumStr);

        for (int i = 0; i < truncatedStepVal; i++)
        {
            strBuilder.Append("000");
        }

        // Parsing the digits with the appended zeros multiplies by 1000 per unit without a
        // big-number pow.
        BigInteger calculatedMonsterHp = new BigInteger(strBuilder.ToString());

        return calculatedMonsterHp;
    }
}
